using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The named waypoints of the current room. Each waypoint holds the camera position that frames it
/// and the three places the burly men stand on there; indexing by name gives those places.
/// </summary>
public class BurlyWaypoints {
	/// <summary>
	/// One waypoint as a room's scene holds it.
	/// </summary>
	[Serializable]
	public class Waypoint {
		public string    name;
		public Vector2   cameraPosition;
		public Vector2[] burlyPositions = new Vector2[0];
	}
	
	/// <summary>
	/// The waypoints a room hands to the mask. When the scene holds none, they are read from the
	/// text resource "Waypoints/" + the active scene's name without spaces, one waypoint a line:
	/// name; camera x, y; man x, y; man x, y; man x, y. Lines starting with # are skipped.
	/// </summary>
	[Serializable]
	public class RoomWaypoints {
		[SerializeField] private Waypoint[] waypoints = new Waypoint[0];
		
		public int NumWaypoints {
			get { return Waypoints.Length; }
		}
		
		public Waypoint[] Waypoints {
			get {
				if (waypoints == null || waypoints.Length == 0) {
					string sceneName = SceneManager.GetActiveScene().name;
					waypoints = Load(sceneName == null ? null : sceneName.Replace(" ", ""));
				}
				return waypoints;
			}
		}
		
		private static Waypoint[] Load(string roomName) {
			List<Waypoint> loaded = new List<Waypoint>();
			TextAsset      file   = string.IsNullOrEmpty(roomName) ? null : Resources.Load<TextAsset>("Waypoints/" + roomName);
			
			if (file == null || string.IsNullOrEmpty(file.text)) {
				return loaded.ToArray();
			}
			
			foreach (string rawLine in file.text.Split('\n')) {
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("#")) {
					continue;
				}
				
				string[] parts    = line.Split(';');
				Waypoint waypoint = new Waypoint();
				waypoint.name           = parts[0].Trim();
				waypoint.cameraPosition = parts.Length > 1 ? ParsePoint(parts[1]) : Vector2.zero;
				waypoint.burlyPositions = new Vector2[Mathf.Max(0, parts.Length - 2)];
				for (int i = 2; i < parts.Length; i++) {
					waypoint.burlyPositions[i - 2] = ParsePoint(parts[i]);
				}
				loaded.Add(waypoint);
			}
			return loaded.ToArray();
		}
		
		private static Vector2 ParsePoint(string text) {
			string[] xy = text.Split(',');
			return new Vector2(float.Parse(xy[0].Trim(), CultureInfo.InvariantCulture), float.Parse(xy[1].Trim(), CultureInfo.InvariantCulture));
		}
	}
	
	private List<Waypoint> waypoints = new List<Waypoint>();
	
	public BurlyWaypoints(RoomWaypoints roomWaypoints) {
		foreach (Waypoint waypoint in roomWaypoints.Waypoints) {
			if (waypoint != null && !string.IsNullOrEmpty(waypoint.name)) {
				waypoints.Add(waypoint);
			}
		}
		// Left to right by camera position, so neighbours in the list are neighbours on screen.
		waypoints.Sort((a, b) => a.cameraPosition.x.CompareTo(b.cameraPosition.x));
	}
	
	/// <summary>
	/// The places the burly men stand on at the named waypoint.
	/// </summary>
	public Vector2[] this[string name] {
		get { return Get(name).burlyPositions; }
	}
	
	public int Count {
		get { return waypoints.Count; }
	}
	
	public bool Contains(string name) {
		return IndexOf(name) >= 0;
	}
	
	public Vector2 CameraPosition(string name) {
		return Get(name).cameraPosition;
	}
	
	/// <summary>
	/// The name of the waypoint whose camera x is nearest to x.
	/// </summary>
	public string Nearest(float x) {
		int nearest = 0;
		for (int i = 1; i < waypoints.Count; i++) {
			if (Mathf.Abs(waypoints[i].cameraPosition.x - x) < Mathf.Abs(waypoints[nearest].cameraPosition.x - x)) {
				nearest = i;
			}
		}
		return waypoints.Count > 0 ? waypoints[nearest].name : null;
	}
	
	/// <summary>
	/// The waypoint next to the named one on the given side (negative: left), or the named one at
	/// the end of the row.
	/// </summary>
	public string Neighbour(string name, float direction) {
		int index = IndexOf(name);
		if (index < 0) {
			return null;
		}
		index = Mathf.Clamp(index + (direction < 0.0f ? -1 : 1), 0, waypoints.Count - 1);
		return waypoints[index].name;
	}
	
	/// <summary>
	/// The first waypoint from the left.
	/// </summary>
	public string First {
		get { return waypoints.Count > 0 ? waypoints[0].name : null; }
	}
	
	private int IndexOf(string name) {
		return waypoints.FindIndex(w => w.name == name);
	}
	
	private Waypoint Get(string name) {
		int index = IndexOf(name);
		if (index < 0) {
			throw new KeyNotFoundException("No waypoint named " + name + " in this room.");
		}
		return waypoints[index];
	}
}
