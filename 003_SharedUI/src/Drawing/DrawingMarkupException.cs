/*
 * Exception for design XML errors. It appends the element's local name to the message and, when
 * the XML was loaded with line info, its line and column.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace SharedUI.Drawing
{
	/// <summary>
	/// デザイン XML の誤り (行と位置を添える)
	/// </summary>
	public class DrawingMarkupException : Exception
	{
		public DrawingMarkupException(XElement ele, string message)
			: base(Format(ele, message))
		{
		}

		static string Format(XElement ele, string message)
		{
			IXmlLineInfo info = ele;
			return info.HasLineInfo() ? $"{message} ({ele.Name.LocalName}: {info.LineNumber} 行 {info.LinePosition} 桁)" : $"{message} ({ele.Name.LocalName})";
		}
	}
}
