/*
 * Downloads the text as a coroutine and polls it once a frame until it is done. A transfer error
 * or an XML parse error reaches OnError as text. Otherwise XDocument is set and OnResourceLoaded
 * is raised. Only one of the two events is raised per load, and only if it has subscribers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Xml;
using System.Xml.Linq;

namespace net.cape.videodlc.common
{
	/// <summary>
	/// Fetches an XML document over WWW and reports through its events when it is parsed or failed.
	/// </summary>
	public class XMLLoader : MonoBehaviour {

		public class ErrorEventArgs : EventArgs
		{
			public string error;

			public override string ToString ()
			{
				return error;
			}
		}

		public event EventHandler OnResourceLoaded;
		public event EventHandler OnError;

		public XDocument XDocument { get; private set; }

		public void LoadResource(string url)
		{
			StartCoroutine(Load(url));
		}

		IEnumerator Load(string url)
		{
			WWW www = new WWW(url);
			while(!www.isDone)
			{
				yield return null;
			}
			string error = www.error;
			if(error == null)
			{
				try
				{
					// When parsing throws, XDocument keeps whatever an earlier load left in it.
					XDocument = XDocument.Parse(www.text);
				}
				catch(XmlException e)
				{
					// The parse message is prefixed with the url.
					error = url+": "+e.Message;
				}
			}
			if(error != null)
			{
				if(OnError!=null)
				{
					OnError(this, new ErrorEventArgs { error = error });
				}
			}
			else if(OnResourceLoaded!=null)
			{
				OnResourceLoaded(this, EventArgs.Empty);
			}
		}
	}
}
