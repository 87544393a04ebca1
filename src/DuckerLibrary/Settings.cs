/*
 * Holds the application's settings, which SaveLoad writes and reads as JSON. It also holds named
 * templates: each is a list of TemplateDASC snapshots taken from an audio session or a microphone.
 * Template lists are compared without regard to order through ScrambledEquals. That comparison
 * depends on TemplateDASC's property-by-property Equals and a matching GetHashCode. Fields marked
 * JsonIgnore, such as the current template name and list, exist only while the program runs.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DuckerLibrary
{
	public class Settings
	{
		//Common
		public bool PermissionRequested { get; set; }
		public bool Permission { get; set; }
		public bool CloseToTray { get; set; }
		public bool MinimizeToTray { get; set; }
		public bool AutoUpdate { get; set; }
		public bool AutoUpdateNotifyIfUpToDate { get; set; }
		public bool RunAtStartup { get; set; }
		public bool ActiveAtStartup { get; set; }
		public bool StartMinimized { get; set; }
		/// <summary>
		/// The constructor also sets this to true, so the initializer and the constructor agree.
		/// </summary>
		public bool RememberLocation { get; set; } = true;
		public bool ControllerSupport { get; set; }
		public bool UpdateNames { get; set; }
		public bool DuckAll { get; set; }
		public string DefaultTemplate { get; set; }

		/// <summary>
		/// Public fields are serialized by Json.NET like properties. They are initialized here
		/// because the constructor never sets them.
		/// </summary>
		public List<ControllerHotkey> ControllerHotkeys = new List<ControllerHotkey>();
		public List<MouseKeyboardHotkey> MouseKeyboardHotkeys = new List<MouseKeyboardHotkey>();

		public string LogPath { get; set; }
		public Dictionary<string, List<TemplateDASC>> TemplateDictionary { get; set; }
		
		/// <summary>
		/// Runtime-only state, never written to the settings file.
		/// </summary>
		[JsonIgnore]
		public string CurrentTemplateName = "";
		[JsonIgnore]
		public List<TemplateDASC> RealCurrentTemplate = new List<TemplateDASC>();
		public List<string> SelectedIdentifiers { get; set; }
		public PeakFunction TriggerPeakFunction { get; set; }
		public DuckFunction TriggerDuckFunction { get; set; }
		public PeakFunction TargetPeakFunction { get; set; }
		/// <summary>
		/// The constructor replaces this initial filter with new PeakFilter(def), so the false
		/// passed here only lasts until the constructor body runs.
		/// </summary>
		private PeakFilter _triggerPeakFilter = new PeakFilter(false);
		public PeakFilter TriggerPeakFilter {
			get { return _triggerPeakFilter; }
			set { _triggerPeakFilter = value; }
		}
		public PeakFilter TargetPeakFilter { get; set; }
		public Tuple<int, int> WindowSize { get; set; }
		/// <summary>
		/// Not set by the constructor, so it stays null until it is assigned or loaded from a file.
		/// </summary>
		public Tuple<int, int> WindowLocation { get; set; }




		/// <summary>
		/// def reaches only the two PeakFilter constructors. SaveLoad passes true when it needs a
		/// fallback object. DuckAll is never set here and keeps false.
		/// </summary>
		public Settings(bool def = false) {
			PermissionRequested = false;
			Permission = false;
			CloseToTray = false;
			MinimizeToTray = true;
			AutoUpdate = false;
			AutoUpdateNotifyIfUpToDate = false;
			RunAtStartup = false;
			ActiveAtStartup = true;
			StartMinimized = false;
			RememberLocation = true;
			ControllerSupport = false;
			UpdateNames = true;
			DefaultTemplate = "";

			LogPath = "log.txt";


			TemplateDictionary = new Dictionary<string, List<TemplateDASC>>();
			SelectedIdentifiers = new List<string>() { "SessionIdentifier" };
			TriggerPeakFunction = new PeakFunction();
			TriggerDuckFunction = new DuckFunction(false);
			TargetPeakFunction = new PeakFunction();
			TriggerPeakFilter = new PeakFilter(def);
			TargetPeakFilter = new PeakFilter(def);
			WindowSize = new Tuple<int, int>(10, 10);
		}

		/// <summary>
		/// An unknown DefaultTemplate returns a new empty list that is not stored in the
		/// dictionary, so adding to it changes no saved template. A null DefaultTemplate would make
		/// ContainsKey throw, which is why the constructor sets "".
		/// </summary>
		public List<TemplateDASC> GetDefaultTemplate() {
			if (TemplateDictionary.ContainsKey(DefaultTemplate)) {
				return TemplateDictionary[DefaultTemplate];
			} else return new List<TemplateDASC>();
		}

		/// <summary>
		/// Refuses a list whose items match, in any order, a template already stored under any
		/// name. For example, with "A" holding [x, y], AddTemplate("B", [y, x]) returns false.
		/// Otherwise it replaces any template of the same name.
		/// </summary>
		public bool AddTemplate(string name, List<TemplateDASC> tempList) {
			if (TemplateDictionary.Values.Any(a => ScrambledEquals(a, tempList))) {
				return false;
			}
			RemoveTemplate(name);
			TemplateDictionary.Add(name, tempList);
			return true;
		}

		/// <summary>
		/// Unlike AddTemplate, this skips the duplicate-content check, so two names can end up
		/// holding equal lists.
		/// </summary>
		public void ReplaceTemplate(string name, List<TemplateDASC> tempList) {
			RemoveTemplate(name);
			TemplateDictionary.Add(name, tempList);
		}

		public void RemoveTemplate(string name) {
			if (TemplateDictionary.ContainsKey(name)) {
				TemplateDictionary.Remove(name);
			}
		}

		public string TemplateName(List<TemplateDASC> listTemp) {
			// FirstOrDefault on a dictionary returns a default KeyValuePair with a null Key when
			// nothing matches. That is why the key is tested for null or empty. As a result, a
			// template stored under the key "" also reports as not found.
			var test = TemplateDictionary.FirstOrDefault(a => ScrambledEquals(a.Value, listTemp));
			if (!string.IsNullOrEmpty(test.Key)) {
				return test.Key;
			}
			return "";
		}
		/// <summary>
		/// Tests multiset equality. It counts each item of list1, then subtracts each item of
		/// list2, and fails at once on an item list1 never had. For example, [a, a, b] against [a,
		/// b, b] counts a=2, b=1, ends with a=1, b=-1, and returns false. Items are used as
		/// dictionary keys, so a null item throws.
		/// </summary>
		public static bool ScrambledEquals<T>(IEnumerable<T> list1, IEnumerable<T> list2) {
			var cnt = new Dictionary<T, int>();
			foreach (T s in list1) {
				if (cnt.ContainsKey(s)) {
					cnt[s]++;
				} else {
					cnt.Add(s, 1);
				}
			}
			foreach (T s in list2) {
				if (cnt.ContainsKey(s)) {
					cnt[s]--;
				} else {
					return false;
				}
			}
			return cnt.Values.All(c => c == 0);
		}
		public override string ToString() {
			// Serializes the whole object with Json.NET, the same form SaveLoad writes.
			return JsonConvert.SerializeObject(this);
		}
	}

	[Serializable]
	public class TemplateDASC : IEquatable<TemplateDASC>
	{
		[JsonIgnore]
		public bool Save { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// Defaults to the first entry of DuckerASC.IdentifierTypes. The microphone constructor
		/// keeps this default.
		/// </summary>
		public List<string> IDType { get; set; } = new List<string>() { DuckerASC.IdentifierTypes[0] };
		public string TemplateID { get; set; }
		public bool isMicrophone { get; set; }
		public bool Trigger { get; set; }
		public bool Target { get; set; }
		public bool TriggerOn { get; set; }
		public bool TargetOn { get; set; }
		public bool DynamicOn { get; set; }
		public bool HighLowOn { get; set; }
		public bool DefaultTarget { get; set; }
		public bool DefaultTrigger { get; set; }
		public float OriginalVolume { get; set; }
		public float DuckThreshold { get; set; }
		public float DynamicThreshold { get; set; }
		public float TriggerThreshold { get; set; }
		public float MinVolume { get; set; }
		public float MaxVolume { get; set; }

		public float Multiplier { get; set; }
		public List<float> InputCoefficients { get; set; }
		public float[] OutputCoefficients { get; set; }

		public float DF_DuckLevel { get; set; }
		public int DF_TotalLength { get; set; }
		public float DF_AttackLength { get; set; }
		public float DF_SustainLength { get; set; }
		public float DF_ReleaseLength { get; set; }
		public float DF_AttackPower { get; set; }
		public float DF_ReleasePower { get; set; }
		public float DF_ReleasePower2 { get; set; }
		public int DF_AttackFormula { get; set; }
		public int DF_ReleaseFormula { get; set; }
		public bool DF_LimitControl { get; set; }

		public float Peak_ReleasePower { get; set; }
		public float Peak_ReleasePower2 { get; set; }
		public int Peak_ReleaseFormula { get; set; }
		public bool Peak_LimitControl { get; set; }

		public TemplateDASC() { Save = true; }

		/// <summary>
		/// Copies an audio session's settings. Enum formulas are stored as ints. DF_ReleasePower2
		/// is always stored as 0 whatever the source holds.
		/// </summary>
		public TemplateDASC(DuckerASC _asc) {
			Save = true;
			DisplayName = _asc.GetProcessName;
			IDType = _asc.SelectedIdentifiers;
			TemplateID = _asc.ASCID;
			isMicrophone = false;
			Trigger = _asc.Trigger;
			Target = _asc.Target;
			TriggerOn = _asc.TriggerOn;
			TargetOn = _asc.TargetOn;
			DynamicOn = _asc.DynamicOn;
			HighLowOn = _asc.HighLowOn;
			DefaultTarget = _asc.DefaultTarget;
			DefaultTrigger = _asc.DefaultTrigger;
			OriginalVolume = _asc.OriginalVolume;
			DuckThreshold = _asc.DuckThreshold;
			DynamicThreshold = _asc.DynamicThreshold;
			TriggerThreshold = _asc.TriggerThreshold;
			MinVolume = _asc.MinVolume;
			MaxVolume = _asc.MaxVolume;

			Multiplier = _asc.Filter.Multiplier;
			InputCoefficients = new List<float>(_asc.Filter.InputCoefficients);
			OutputCoefficients = _asc.Filter.OutputCoefficients;

			DF_DuckLevel = _asc.Function.DuckPercent;
			DF_TotalLength = _asc.Function.Length;
			DF_AttackLength = _asc.Function.AttackLength;
			DF_SustainLength = _asc.Function.SustainLength;
			DF_ReleaseLength = _asc.Function.ReleaseLength;
			DF_AttackPower = _asc.Function.AttackPower;
			DF_ReleasePower = _asc.Function.ReleasePower;
			DF_ReleasePower2 = 0f;
			DF_AttackFormula = (int)_asc.Function.AttackFormula;
			DF_ReleaseFormula = (int)_asc.Function.ReleaseFormula;
			DF_LimitControl = _asc.Function.LimitControl;

			Peak_ReleasePower = _asc.PeakFunction.ReleasePower;
			Peak_ReleasePower2 = _asc.PeakFunction.ReleasePower2;
			Peak_ReleaseFormula = (int)_asc.PeakFunction.ReleaseFormula;
			Peak_LimitControl = _asc.PeakFunction.LimitControl;
		}

		/// <summary>
		/// Same flattening as the session constructor, but it leaves IDType at its default and
		/// marks the template as a microphone.
		/// </summary>
		public TemplateDASC(Microphone _mic) {
			Save = true;
			DisplayName = _mic.Name;
			TemplateID = _mic.GetIdentifier();
			isMicrophone = true;
			Trigger = _mic.Trigger;
			TriggerOn = _mic.TriggerOn;
			Target = _mic.Target;
			TargetOn = _mic.TargetOn;
			DynamicOn = _mic.DynamicOn;
			HighLowOn = _mic.HighLowOn;
			DefaultTrigger = _mic.DefaultTrigger;
			DefaultTarget = _mic.DefaultTarget;
			OriginalVolume = _mic.OriginalVolume;
			DuckThreshold = _mic.DuckThreshold;
			DynamicThreshold = _mic.DynamicThreshold;
			TriggerThreshold = _mic.TriggerThreshold;
			MinVolume = _mic.MinVolume;
			MaxVolume = _mic.MaxVolume;

			Multiplier = _mic.Filter.Multiplier;
			InputCoefficients = new List<float>(_mic.Filter.InputCoefficients);
			OutputCoefficients = _mic.Filter.OutputCoefficients;

			DF_DuckLevel = _mic.Function.DuckPercent;
			DF_TotalLength = _mic.Function.Length;
			DF_AttackLength = _mic.Function.AttackLength;
			DF_SustainLength = _mic.Function.SustainLength;
			DF_ReleaseLength = _mic.Function.ReleaseLength;
			DF_AttackPower = _mic.Function.AttackPower;
			DF_ReleasePower = _mic.Function.ReleasePower;
			DF_ReleasePower2 = 0f;
			DF_AttackFormula = (int)_mic.Function.AttackFormula;
			DF_ReleaseFormula = (int)_mic.Function.ReleaseFormula;
			DF_LimitControl = _mic.Function.LimitControl;

			Peak_ReleasePower = _mic.PeakFunction.ReleasePower;
			Peak_ReleasePower2 = _mic.PeakFunction.ReleasePower2;
			Peak_ReleaseFormula = (int)_mic.PeakFunction.ReleaseFormula;
			Peak_LimitControl = _mic.PeakFunction.LimitControl;
		}

		public TemplateDASC(TemplateDASC source) {
			Save = true;
			DisplayName = source.DisplayName;
			// IDType gets its own list, and a null stays null. InputCoefficients and
			// OutputCoefficients, below, stay shared with source, so changing their items affects
			// both objects.
			IDType = source.IDType?.ToList();
			TemplateID = source.TemplateID;
			isMicrophone = source.isMicrophone;
			Trigger = source.Trigger;
			TriggerOn = source.TriggerOn;
			Target = source.Target;
			TargetOn = source.TargetOn;
			DynamicOn = source.DynamicOn;
			HighLowOn = source.HighLowOn;
			DefaultTrigger = source.DefaultTrigger;
			DefaultTarget = source.DefaultTarget;
			OriginalVolume = source.OriginalVolume;
			DuckThreshold = source.DuckThreshold;
			DynamicThreshold = source.DynamicThreshold;
			TriggerThreshold = source.TriggerThreshold;
			MinVolume = source.MinVolume;
			MaxVolume = source.MaxVolume;

			Multiplier = source.Multiplier;
			InputCoefficients = source.InputCoefficients;
			OutputCoefficients = source.OutputCoefficients;

			DF_DuckLevel = source.DF_DuckLevel;
			DF_TotalLength = source.DF_TotalLength;
			DF_AttackLength = source.DF_AttackLength;
			DF_SustainLength = source.DF_SustainLength;
			DF_ReleaseLength = source.DF_ReleaseLength;
			DF_AttackPower = source.DF_AttackPower;
			DF_ReleasePower = source.DF_ReleasePower;
			DF_ReleasePower2 = source.DF_ReleasePower2;
			DF_AttackFormula = source.DF_AttackFormula;
			DF_ReleaseFormula = source.DF_ReleaseFormula;
			DF_LimitControl = source.DF_LimitControl;

			Peak_ReleasePower = source.Peak_ReleasePower;
			Peak_ReleasePower2 = source.Peak_ReleasePower2;
			Peak_ReleaseFormula = source.Peak_ReleaseFormula;
			Peak_LimitControl = source.Peak_LimitControl;

		}

		/// <summary>
		/// Walks every public property, including Save, and logs the first one that differs. Lists
		/// and arrays are compared item by item in order, so IDType lists holding the same items in
		/// a different order count as unequal.
		/// </summary>
		public bool Equals(TemplateDASC other) {
			if (other == null)
				return false;
			foreach (var prop in GetType().GetProperties()) {
				if (!ValueEquals(prop.GetValue(this), prop.GetValue(other))) {
					Logger.Log.AddEntry("Inequality: " + prop.Name +", "+ prop.GetValue(this) + " != " + prop.GetValue(other));
					return false;
				}
			}
			return true;
		}

		private static bool ValueEquals(object a, object b) {
			// object.Equals covers nulls and same references. List<float> and float[] both
			// implement ICollection, so they reach the element-wise SequenceEqual.
			return object.Equals(a, b) || (a is ICollection x && b is ICollection y && x.Cast<object>().SequenceEqual(y.Cast<object>()));
		}

		public override int GetHashCode() {
			unchecked // Overflow is fine, just wrap
			{
				int hash = 17;
				foreach (var prop in GetType().GetProperties()) {
					// lists and arrays are equal by their items (ValueEquals), so they add nothing here
					hash = hash * 31 + (prop.GetValue(this) is object value && !(value is ICollection) ? value.GetHashCode() : 0);
				}
				return hash;
			}
		}

		/// <summary>
		/// Sends any TemplateDASC to the typed Equals. Nulls and other types give false.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;
			TemplateDASC tObj = obj as TemplateDASC;
			if (tObj == null)
				return false;
			else
				return Equals(tObj);
		}

		/// <summary>
		/// ReferenceEquals handles the case where both sides are null. The casts to object keep the
		/// null checks from calling this operator again and recursing.
		/// </summary>
		public static bool operator ==(TemplateDASC a, TemplateDASC b) {
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, b)) {
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null)) {
				return false;
			}

			// Return true if the fields match
			return a.Equals(b);
		}
		public static bool operator !=(TemplateDASC a, TemplateDASC b) {
			return !(a == b);
		}

		public override string ToString() {
			return "";
		}
	}
}
