// 代役 (stand-in): Xamarin.Forms の UriImageSource と StreamImageSource。Droid のコード (ImagePlatform) だけが名前を使う。
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public sealed class UriImageSource : ImageSource
	{
		public Uri Uri { get; set; }
	}

	public class StreamImageSource : ImageSource
	{
		public Func<CancellationToken, Task<Stream>> Stream { get; set; }
	}
}
