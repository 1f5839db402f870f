// Stand-in for the cross-promotion SDK: the controller singleton that shows or hides the
// promotion's entry point and tells when the promotion is opened or closed (nothing is drawn), and
// its settings, whose server endpoints come from a settings file (crosspromotion.xml beside the
// program, or SettingsPath).
using System;
using System.IO;
using System.Xml.Linq;
using UnityEngine;
using net.cape.crosspromotion.model;

public class CrossPromotionController : MonoBehaviour {

	public static CrossPromotionController Instance;
	public static string SettingsPath = Path.Combine(AppContext.BaseDirectory, "crosspromotion.xml");

	// The SDK's sleep check answers this; only a test sets it.
	public bool sleeping;

	public event Action<bool> OnCrossPromoActivated;

	// True only while the user has the promotion open: nothing is drawn to open it, so only a
	// caller's set makes it true; showing its entry point leaves taps to the game. A change raises
	// OnCrossPromoActivated.
	public bool IsActive {
		get { return active; }
		set {
			if(active == value)
				return;
			active = value;
			if(OnCrossPromoActivated != null)
				OnCrossPromoActivated(value);
		}
	}

	bool active;
	ConfigParser config;

	void Awake(){
		Instance = this;
		config = new ConfigParser(XDocument.Load(SettingsPath));
	}

	// The promotion's entry point: nothing is drawn.
	public void Show(){
	}

	public void Hide(){
	}

	public bool UpdateSleepStatus(){
		return sleeping;
	}

	public ConfigParser GetConfigParser(){
		return config;
	}
}

namespace net.cape.crosspromotion.model {

	public class ConfigParser {

		EndPoints endPoints;

		public ConfigParser(XDocument settings){
			endPoints = new EndPoints(settings.Root.Element("endpoints"));
		}

		public EndPoints GetEndPoints(){
			return endPoints;
		}
	}

	public class EndPoints {

		XElement endpoints;

		public EndPoints(XElement endpoints){
			this.endpoints = endpoints;
		}

		public string GetElementValue(string key){
			foreach(XElement e in endpoints.Elements("endpoint"))
				if((string)e.Attribute("name") == key)
					return e.Value;
			return null;
		}
	}
}
