/*
 * Reads a video's XML element. It gives the preview element's text, and the text of the first
 * format element whose name and quality attributes both match exactly, or null when none does.
 */
using System.Xml.Linq;

namespace net.cape.videodlc.model
{
	/// <summary>
	/// Reads a video's XML: &lt;video&gt;&lt;preview&gt;url&lt;/preview&gt;&lt;format name="Mp4"
	/// quality="High"&gt;url&lt;/format&gt;...&lt;/video&gt;.
	/// </summary>
	public class VideoItemParser {

		XElement root;

		public VideoItemParser(XElement root)
		{
			this.root = root;
		}

		public string ImagePreviewUrl
		{
			// A missing preview element gives null, since a null XElement casts to a null string.
			get { return (string)root.Element("preview"); }
		}

		public string GetVideoFormatUrl(string format, string quality)
		{
			foreach(XElement f in root.Elements("format"))
			{
				if((string)f.Attribute("name") == format && (string)f.Attribute("quality") == quality)
				{
					return f.Value;
				}
			}
			return null;
		}
	}
}
