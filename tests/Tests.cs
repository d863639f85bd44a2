/*
 * Drives level 0 through the stub player loop in quarter-second frames and checks spawning,
 * falling, steering, landing, colour matching, explosions, the HUD and the restart. xUnit builds a
 * new Tests object for each test, so the constructor reloads the level and runs one frame, giving
 * each test a fresh scene with Start already called. Helpers find components through
 * Application.scene, and Drop sets a blob's tag before it lands so the stack is predictable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class Tests {
	public Tests() {
		Application.levels = new() { Game.Level0 };
		Application.LoadLevel(0);
		Application.Frame(0.25f);
	}

	static IEnumerable<T> All<T>() => Application.scene.Select(g => g.GetComponent<T>()).Where(c => c != null);
	/// <summary>
	/// Spawned blobs are appended to the scene after the bounds, so the last ColorBlob is the most
	/// recent one.
	/// </summary>
	static ColorBlob Newest => All<ColorBlob>().Last();
	/// <summary>
	/// In scene order: seconds, last combo, best combo, as Level0 creates them.
	/// </summary>
	static string[] Hud => All<GUIText>().Select(t => t.text).ToArray();
	static bool Live(Component c) => Application.scene.Contains(c.gameObject);
	static Vector3 At(Component c) => c.transform.position;

	static void Run(float seconds) {
		// Whole frames only, so a time that is not a multiple rounds up; for example, Run(0.3f)
		// runs two frames.
		for(; seconds > 0; seconds -= 0.25f) Application.Frame(0.25f);
	}

	/// <summary>
	/// The button lasts one frame, because Frame clears the buttons afterwards.
	/// </summary>
	static void Press(string button) {
		Input.buttons.Add(button);
		Run(0.25f);
	}

	// Tags the blob about to fall, presses the buttons one a frame, and lets it fall until it lands.
	static ColorBlob Drop(string tag, params string[] buttons) {
		ColorBlob blob = Newest;
		blob.Initialize(All<BlobSpawner>().First().transform, tag);
		foreach(string b in buttons) Press(b);
		while(!blob.IsSleeping()) Run(0.25f);
		return blob;
	}

	[Fact]
	public void SpawnHandsControlToEachNewBlob() {
		ColorBlob first = Newest;
		Assert.Equal(new Vector3(3, 12, 0), At(first));
		Assert.Contains(first.tag, new[] { "RedBlob", "GreenBlob", "BlueBlob", "YellowBlob" });
		Assert.True(first.isControlled());
		Drop("BlueBlob");
		Assert.Equal(Color.blue, first.renderer.material.color);
		Assert.False(first.isControlled());
		Assert.True(Newest.isControlled());
	}

	[Fact]
	public void BlobFallsOneCellASecond() {
		// Counting the constructor's frame, the blob is at y 11 after 0.5 s and after 1.25 s, and
		// at y 10 after 1.75 s.
		ColorBlob blob = Newest;
		Run(0.25f);
		Assert.Equal(11, At(blob).y);
		Run(0.75f);
		Assert.Equal(11, At(blob).y);
		Run(0.5f);
		Assert.Equal(10, At(blob).y);
	}

	[Fact]
	public void SteeringStopsAtWallsAndBlobs() {
		ColorBlob blob = Newest;
		// From x 3 the first two presses reach x 1, and the third is stopped by the wall at x 0.
		Press("Left"); Press("Left"); Press("Left");
		Assert.Equal(new Vector3(1, 11, 0), At(blob));
		blob.setMoveDirection(Vector3.right);
		Run(0.25f);
		Assert.Equal(2, At(blob).x);
		Press("Down"); Press("Down"); Press("Down"); Press("Down");
		Assert.Equal(8, At(blob).y);
		Drop("RedBlob");
		Drop("GreenBlob", "Left");
		ColorBlob beside = Newest;
		while(At(beside).y > 2) Run(0.25f);
		// At y 2 the cell to the left, (2, 2), holds the green blob, so the press leaves this blob
		// at x 3.
		Press("Left");
		Assert.Equal(3, At(beside).x);
	}

	[Fact]
	public void BlobLandsOnFloorOrBlob() {
		// The floor is at y 0, so the first blob rests at y 1 and the next stacks at y 2.
		Assert.Equal(new Vector3(3, 1, 0), At(Drop("RedBlob")));
		ColorBlob blob = Drop("GreenBlob");
		Assert.Equal(new Vector3(3, 2, 0), At(blob));
		Assert.NotEqual(blob, Newest);
	}

	[Fact]
	public void BlobsOfAColourConnectAndFourDissolve() {
		Drop("BlueBlob", "Right");
		Drop("GreenBlob", "Right");
		ColorBlob left = Drop("RedBlob", "Left", "Left");
		Drop("RedBlob");
		ColorBlob green = Drop("GreenBlob");
		Drop("RedBlob", "Left");
		Drop("RedBlob", "Left");
		Assert.True(Live(left));
		Drop("GreenBlob", "Right");
		Run(1);
		Assert.False(Live(left));
		// the green that fell away from its pair counts with it no more: three greens stay
		Drop("GreenBlob", "Right");
		Drop("BlueBlob");
		Run(11);
		Assert.True(Live(green));
	}

	[Fact]
	public void DissolveExplodesAndChains() {
		Drop("GreenBlob", "Left", "Left");
		Drop("GreenBlob", "Left");
		ColorBlob green = Drop("GreenBlob");
		ColorBlob red = Drop("RedBlob", "Right");
		Drop("GreenBlob", "Right");
		Drop("RedBlob", "Right", "Right");
		Drop("RedBlob", "Right", "Right", "Right");
		Drop("RedBlob", "Right", "Right");
		StringWriter sound = new StringWriter();
		// Output is captured to catch the bell that the stub's AudioSource.Play writes.
		Console.SetOut(sound);
		while(Live(red)) Run(0.25f);
		// One explosion for each of the four dissolved reds, each coloured red.
		Assert.Equal(new[] { Color.red, Color.red, Color.red, Color.red }, All<ParticleSystem>().Select(p => p.startColor));
		Assert.Contains('\a', sound.ToString());
		Run(1);
		Assert.False(Live(green));
		// Skip(1) drops the seconds line.
		Assert.Equal(new[] { "Last Combo : 2", "Best Combo : 2" }, Hud.Skip(1));
		Run(1);
		Assert.Empty(All<Explosion>());
	}

	[Fact]
	public void HudCountsDownToTheDissolve() {
		Assert.Equal(new[] { "10", "Last Combo : 0", "Best Combo : 0" }, Hud);
		Run(1);
		Assert.Equal("9", Hud[0]);
	}

	[Fact]
	public void StackUnderTheFinishLineRestarts() {
		ColorBlob first = Drop("RedBlob");
		// Alternating colours stack eleven blobs in column 3, rows 1 to 11, with no two neighbours
		// alike.
		for(int i = 1; i < 11; i++) Drop(i % 2 == 0 ? "RedBlob" : "GreenBlob");
		Run(0.5f);
		Assert.False(Live(first));
		Assert.Single(All<ColorBlob>(), b => b.tag != "Bound");
	}

	[Fact]
	public void BoundsAreWhiteAndAsleep() {
		// The first ColorBlob is the Bound at (0, 0), because the prefab blob was removed from the
		// scene.
		ColorBlob wall = All<ColorBlob>().First();
		Assert.Equal("Bound", wall.tag);
		Assert.Equal(Color.white, wall.renderer.material.color);
		Assert.True(wall.IsSleeping());
	}
}
