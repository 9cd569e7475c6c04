/*
 * Checks single parts of the game on their own: camera sizing and drag threshold, the circle and
 * arc meshes with a wiggle, the object pool, and the saved player data. Most tests build a bare
 * Program, add components by type name through dynamic, then advance frames. The data tests either
 * run two Programs over one data directory, so the second reads what the first wrote, or plant a
 * bad info.dat before Prepare loads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

public class ComponentTests
{
	[Fact]
	public void TheCameraWidensOnScreensNarrowerThanNineBySixteenAndTheDragThresholdIsHalfACentimetre()
	{
		Program tall = new Program().Prepare(1, 1080, 2160);
		tall.Game.Start();
		Program usual = Program.Launch();

		// 1080 by 2160 gives an aspect of 0.5, narrower than 9/16 = 0.5625, so the expected size
		// is 5 × 0.5625 / 0.5 = 5.625; the usual launch keeps 5.
		Assert.Equal(5.625f, (float)tall.Static("UnityEngine.Camera", "main").orthographicSize, 3);
		Assert.Equal(5f, (float)usual.Static("UnityEngine.Camera", "main").orthographicSize, 3);
		dynamic eventSystem = usual.Static("UnityEngine.Object", "FindObjectOfType", usual.Type("UnityEngine.EventSystems.EventSystem"));
		Assert.Equal(62, (int)eventSystem.pixelDragThreshold);
	}

	[Fact]
	public void TheDiscTheSweptArcAndTheWiggleFollowTheirFields()
	{
		Program program = new Program();
		// Components are created from type names, so the test needs no compile-time reference to
		// the game's classes.
		dynamic disc = program.New("UnityEngine.GameObject", "disc", new Type[0]).AddComponent(program.Type("BuildFilledCircleMesh"));
		dynamic progress = program.New("UnityEngine.GameObject", "progress", new Type[0]).AddComponent(program.Type("TestProgress"));
		dynamic arc = program.New("UnityEngine.GameObject", "arc", new Type[0]).AddComponent(program.Type("BuildCircleMesh"));
		dynamic wiggle = program.New("UnityEngine.GameObject", "wiggle", new Type[0]).AddComponent(program.Type("SinusWiggle"));
		progress.circle = arc;
		wiggle.animate = true;

		program.Frames(60);

		// 17 vertices are the centre plus 16 rim points; elements 45 to 47 are the sixteenth fan
		// triangle, which closes from the centre through vertex 16 back to vertex 1.
		Assert.Equal(17, disc.mesh.vertices.Length);
		Assert.Equal(new[] { 0, 16, 1 }, ((int[])disc.mesh.triangles)[45..48]);
		// A rim x of 50 and a bounds height of 100 both give a radius of 50.
		Assert.Equal(50f, (float)disc.mesh.vertices[5].x, 3);
		Assert.Equal(100f, (float)disc.mesh.bounds.size.y, 3);
		Assert.Equal(30f, (float)arc.endAngle, 3);
		dynamic rim = arc.mesh.vertices[arc.mesh.vertices.Length - 1];
		// (25, 43.301) is 50·cos 60° and 50·sin 60°, a point at radius 50.
		Assert.Equal(25f, (float)rim.x, 3);
		Assert.Equal(43.301f, (float)rim.y, 3);
		// 5·sin 0.5 is about 2.397 degrees, checked to two decimals.
		Assert.Equal(Math.Sin(0.5) * 5, (float)wiggle.transform.eulerAngles.y, 2);
	}

	[Fact]
	public void ThePoolHandsOutInactiveObjectsGrowsOrRunsOutAndTakesAllBack()
	{
		Program program = new Program();
		dynamic prefab = program.New("UnityEngine.GameObject", "prefab", new Type[0]);
		// Both pools hold one object and differ only in the third argument; only the pool given
		// true makes a new object when its one is in use.
		dynamic fixedPool = program.New("NewObjectPoolerScript", prefab, 1, false, true);
		dynamic growing = program.New("NewObjectPoolerScript", prefab, 1, true, true);

		dynamic taken = fixedPool.GetPooledObject();
		Assert.False((bool)taken.activeSelf);
		taken.SetActive(true);
		// With its single object active, the fixed pool has nothing left to hand out.
		Assert.Null((object)fixedPool.GetPooledObject());
		growing.GetPooledObject().SetActive(true);
		Assert.NotNull((object)growing.GetPooledObject());

		fixedPool.ClearPooledObject();
		Assert.False((bool)taken.activeSelf);
		// Clearing deactivates the object without destroying it, so the same instance is handed
		// out again.
		Assert.Same((object)taken, (object)fixedPool.GetPooledObject());
	}

	[Fact]
	public void ThePlayersDataIsSavedLoadedAndExported()
	{
		Program first = new Program().Prepare();
		dynamic data = first.Static("DataManager", "Instance");
		data.Credits = 7;
		data.TopScore = 12f;
		// InvalidateData writes the save, which the second Program loads because it starts on the
		// same data directory.
		data.InvalidateData();

		dynamic loaded = new Program(first.Data).Prepare().Static("DataManager", "Instance");

		Assert.Equal(7, (int)loaded.Credits);
		Assert.Equal(12f, (float)loaded.TopScore);
		// The string export is the Base64 form of the byte export.
		Assert.Equal(Convert.ToBase64String(loaded.PlayerDataToBytes()), (string)loaded.GetPlayerDataToString());
	}

#pragma warning disable SYSLIB0011
	[Fact]
	public void ACorruptOrForeignSaveFallsBackToFreshDefaults()
	{
		// Two well-formed saves of the wrong type and one unreadable file, each tried in a fresh
		// data directory.
		foreach (object foreign in new object[] { new List<string> { "x" }, new[] { 1, 2 }, "corrupt" }) {
			Program program = new Program();
			string file = Path.Combine(program.Data, "info.dat");
			if (foreign is string)
				File.WriteAllBytes(file, new byte[] { 0, 1, 0, 0, 0, 255, 255, 7 });
			else
				using (FileStream stream = File.Create(file))
					new BinaryFormatter().Serialize(stream, foreign);

			dynamic data = program.Prepare().Static("DataManager", "Instance");

			Assert.Equal(0, (int)data.Credits);
			// The defaults are no credits, the first two of five themes unlocked, and a colour
			// index of -1 on square (7, 7).
			Assert.Equal(new[] { true, true, false, false, false }, (bool[])data.PlayerData.UnlockedThemes);
			Assert.Equal(-1, (int)data.PlayerBoard[7, 7].CurrentColorIndex);
		}
	}
#pragma warning restore SYSLIB0011
}
