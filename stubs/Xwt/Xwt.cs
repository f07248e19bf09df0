// Stand-in for the Xwt toolkit (images, colours, drawing context, timers): plain values that draw nothing; called members only.
using System;
using System.IO;
using System.Reflection;

namespace Xwt
{
	public struct Point
	{
		public Point (double x, double y) { X = x; Y = y; }
		public double X { get; set; }
		public double Y { get; set; }
	}

	public static class Application
	{
		// Runs on the GLib main loop (the Gtk# one) every ms milliseconds while the callback returns true.
		public static void TimeoutInvoke (int ms, Func<bool> action) => GLib.Timeout.Add ((uint)ms, () => action ());
	}
}

namespace Xwt.Drawing
{
	public struct Color
	{
		public Color (double red, double green, double blue, double alpha = 1) { Red = red; Green = green; Blue = blue; Alpha = alpha; }
		public double Red { get; set; }
		public double Green { get; set; }
		public double Blue { get; set; }
		public double Alpha { get; set; }
	}

	public class Image : IDisposable
	{
		public string Name { get; set; }
		public string[] Styles { get; set; } = new string [0];
		public double Width { get; set; }
		public double Height { get; set; }

		public Image WithStyles (params string[] styles) => new Image { Name = Name, Styles = styles, Width = Width, Height = Height };

		public static Image FromResource (string resource) => FromResource (Assembly.GetCallingAssembly (), resource);
		public static Image FromResource (Type type, string resource) => FromResource (type.Assembly, resource);

		// Reads the size from the PNG header when the assembly embeds the resource; the host's images are not here, so a missing one is empty.
		static Image FromResource (Assembly assembly, string resource)
		{
			var image = new Image { Name = resource };
			using (var s = assembly.GetManifestResourceStream (resource)) {
				var h = new byte [24];
				if (s != null && s.Read (h, 0, 24) == 24 && h [1] == 'P' && h [2] == 'N' && h [3] == 'G') {
					image.Width = (h [16] << 24) | (h [17] << 16) | (h [18] << 8) | h [19];
					image.Height = (h [20] << 24) | (h [21] << 16) | (h [22] << 8) | h [23];
				}
			}
			return image;
		}

		public void Dispose () { }
	}

	public class Context : IDisposable
	{
		public void DrawImage (Image img, Point location, double alpha) { }
		public void Dispose () { }
	}
}
