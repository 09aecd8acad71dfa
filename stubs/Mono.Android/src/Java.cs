// 代役 (stand-in): Mono.Android の Java.Lang / Java.IO。部品が呼ぶ型とメンバーだけ。
using System;
using System.Threading;

namespace Java.Lang
{
	/// <summary>Java 側オブジェクトの基底。Handle は Dispose までは 0 以外。</summary>
	public class Object : IDisposable
	{
		static long s_LastHandle;

		public IntPtr Handle { get; private set; } = new IntPtr(Interlocked.Increment(ref s_LastHandle));

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This only sets Handle to zero, whereas Mono.Android also releases the reference to the
		/// Java-side object.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			Handle = IntPtr.Zero;
		}
	}

	public interface ICharSequence
	{
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string m_Value;

		public String(string value)
		{
			m_Value = value;
		}

		public override string ToString() => m_Value;
	}

	public sealed class Runtime : Object
	{
		static readonly Runtime s_Runtime = new Runtime();

		Runtime() { }

		public static Runtime GetRuntime() => s_Runtime;

		public void Gc() => GC.Collect();
	}

	public class OutOfMemoryError : System.Exception
	{
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string pathname)
		{
			Path = pathname;
		}

		public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child))
		{
		}

		public string Path { get; }

		public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

		public bool SetReadable(bool readable, bool ownerOnly)
		{
			if (!System.IO.File.Exists(Path)) return false;
			var bits = ownerOnly ? System.IO.UnixFileMode.UserRead : System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.GroupRead | System.IO.UnixFileMode.OtherRead;
			var mode = System.IO.File.GetUnixFileMode(Path);
			System.IO.File.SetUnixFileMode(Path, readable ? mode | bits : mode & ~bits);
			return true;
		}
	}

	public class FileNotFoundException : System.Exception
	{
		public FileNotFoundException(string message) : base(message) { }
	}
}
