/*
 * Stores a Settings object as a JSON file with Json.NET and reads it back. Errors are written to
 * Logger.Log and are not thrown to the caller. Loading always returns a usable object: if the file
 * is missing, empty or unreadable, it falls back to new Settings(true).
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace DuckerLibrary
{
	public static class SaveLoad
	{
		/// <summary>
		/// Overwrites an existing file only when overwrite is true. Otherwise it creates the folder
		/// if needed and writes a new file. If the file exists and overwrite is false, it only
		/// logs. With an empty path, Path.Combine gives just fileName, so the file lands relative
		/// to the working directory and no folder is created.
		/// </summary>
		public static void SaveSettings(string path, string fileName, Settings set, bool overwrite = false) {
			if (FileExists(Path.Combine(path, fileName)) & overwrite) {
				try {
					string json = JsonConvert.SerializeObject(set);
					File.WriteAllText(Path.Combine(path, fileName), json);
					Logger.Log.AddEntry("Saved to file.");
				} catch (Exception e) {
					Logger.Log.AddEntry("Save error: " + e.Message);
				}
			} else if (!FileExists(Path.Combine(path, fileName))) {
				try {
					// Path.Combine treats an empty path as nothing. The empty check here also
					// skips CreateDirectory, because Directory.CreateDirectory rejects an empty
					// string.
					if (path != "" && !FolderExists(path))
						Directory.CreateDirectory(path);
					string json = JsonConvert.SerializeObject(set);
					File.WriteAllText(Path.Combine(path, fileName), json);
					Logger.Log.AddEntry("Saved to file.");
				} catch (Exception e) {
					Logger.Log.AddEntry("Save error: " + e.Message);
				}
			} else Logger.Log.AddEntry("Save error: File exists, overwrite not allowed.");
		}

		public static Settings LoadSettings(string path, string fileName) {
			Settings output = null;
			if (FileExists(Path.Combine(path, fileName))) {
				try {
					string json = File.ReadAllText(Path.Combine(path, fileName));
					if (json != "") {
						// Replace makes lists read from JSON take the place of the ones the
						// constructor made instead of adding to them. NullValueHandling.Ignore
						// means null values in the file leave the constructor's values in place.
						output = JsonConvert.DeserializeObject<Settings>(json,
							new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace, DefaultValueHandling = DefaultValueHandling.Populate, NullValueHandling = NullValueHandling.Ignore }
						);
						Logger.Log.AddEntry("Loaded from file.");
					} else
						Logger.Log.AddEntry("Load error: Empty file.");
				} catch (Exception e) {
					Logger.Log.AddEntry("Load error: " + e.Message);
				}
			} else Logger.Log.AddEntry("Load failed: File doesn't exist.");

			// Reached with null when the file is missing, empty, fails to parse, or holds the JSON
			// literal null.
			if (output == null)
				output = new Settings(true);
			return output;
		}

		public static bool FileExists(string path) {
			// An empty path returns false without touching the disk.
			if (path == "")
				return false;
			return File.Exists(path);
		}

		public static bool FolderExists(string path) {
			if (path == "")
				return false;
			return Directory.Exists(path);
		}
	}
}
