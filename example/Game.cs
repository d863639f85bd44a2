// The start, the host's part: builds level 0 in code, runs the player loop, reads the arrow keys, draws the well.
using UnityEngine;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

public class Game {
	/// <summary>
	/// The well spans x 0 to 7 and y 0 to 12, with walls at x 0 and 7, the floor at y 0 and the
	/// Finish row at y 12.
	/// </summary>
	const int Width = 7, Height = 12;

	static void Main() {
		Application.levels.Add(Level0);
		Application.LoadLevel(0);
		Stopwatch clock = Stopwatch.StartNew();
		Console.Clear();
		while(true)
		{
			// ConsoleKey names lose their Arrow suffix, so LeftArrow becomes the button Left; the
			// stub clears these buttons after each frame.
			while(Console.KeyAvailable)
				Input.buttons.Add(Console.ReadKey(true).Key.ToString().Replace("Arrow", ""));
			// Passing wall-clock time minus Time.time keeps game time in step with real time
			// however long a frame took.
			Application.Frame((float)clock.Elapsed.TotalSeconds - Time.time);
			Draw();
			Thread.Sleep(50);
		}
	}

	// Level 0 as its scene would hold it; the prefabs are kept out of the scene.
	public static void Level0() {
		GameObject explosion = Make("Explosion", 0, 0, typeof(Explosion), typeof(ParticleSystem));
		explosion.GetComponent<Explosion>().lifeTime = 0.5f;
		GameObject blob = Make("Blob", 0, 0, typeof(ColorBlob), typeof(Renderer), typeof(Collider));
		blob.GetComponent<ColorBlob>().explosionPrefab = explosion.transform;
		// The prefabs leave the scene, so they get no Start or Update and are not drawn; they stay
		// reachable only through the fields set above.
		Application.scene.Remove(explosion);
		Application.scene.Remove(blob);
		for(int x = 0; x <= Width; x++)
			for(int y = 0; y <= Height; y++)
				if(x == 0 || x == Width || y == 0) Make("Bound", x, y, typeof(ColorBlob), typeof(Renderer), typeof(Collider)).tag = "Bound";
				else if(y == Height) Make("Finish", x, y, typeof(Collider)).tag = "Finish";
		// Width / 2 is integer division, so the spawner stands at (3, 12).
		BlobSpawner spawner = Make("Spawner", Width / 2, Height, typeof(BlobSpawner), typeof(AudioSource)).GetComponent<BlobSpawner>();
		spawner.blobPrefab = blob.transform;
		spawner.secondsDisplay = Make("Seconds", 0, 0, typeof(GUIText)).GetComponent<GUIText>();
		spawner.comboDisplay = Make("Combo", 0, 0, typeof(GUIText)).GetComponent<GUIText>();
		spawner.bestComboDisplay = Make("Best Combo", 0, 0, typeof(GUIText)).GetComponent<GUIText>();
	}

	static GameObject Make(string name, int x, int y, params Type[] components) {
		GameObject g = new GameObject(name);
		g.transform.position = new Vector3(x, y, 0);
		foreach(Type t in components) g.AddComponent(t);
		return g;
	}

	// The renderer's stand-in: a letter for a blob's tag, # for a Bound block, * for an explosion.
	static void Draw() {
		char[][] well = Enumerable.Range(0, Height + 1).Select(y => new string(' ', Width + 1).ToCharArray()).ToArray();
		foreach(GameObject g in Application.scene)
		{
			char c = g.GetComponent<Explosion>() != null ? '*' : g.tag == "Bound" ? '#' : g.tag.EndsWith("Blob") ? g.tag[0] : ' ';
			// Rows are flipped so that y 0 is the bottom line: y 12 goes to row 0 and y 1 to row
			// 11.
			if(c != ' ') well[Height - (int)g.transform.position.y][(int)g.transform.position.x] = c;
		}
		string hud = string.Join("\x1b[K\n", Application.scene.Select(g => g.GetComponent<GUIText>()).Where(t => t != null).Select(t => t.text));
		// ESC[H homes the cursor, ESC[K clears the rest of each line and ESC[J clears the rest of
		// the screen, so each frame overwrites the last one in place.
		Console.Write("\x1b[H" + string.Join("\x1b[K\n", well.Select(r => new string(r))) + "\x1b[K\n" + hud + "\x1b[K\x1b[J");
	}
}
