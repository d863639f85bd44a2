/*
 * Spawns falling blobs and runs timed dissolve rounds that score combos. A new randomly coloured
 * blob, given player control, appears whenever none exist or all sleep. Every ten seconds, and on
 * following frames while woken blobs still fall, each blob is asked to dissolve and reports back
 * through the SendMessage handlers below.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

enum BlobColor
{
	RedBlob = 1,
	GreenBlob = 2,
	BlueBlob = 3,
	YellowBlob = 4
};

public class BlobSpawner : MonoBehaviour {

	public Transform blobPrefab;
	float nextDisolve;
	List<ColorBlob>	spawnedBlobs = new List<ColorBlob>();
	System.Random random = new System.Random();
	float tenSeconds = 10.0f;

	bool allBlobsSleeping;

	ColorBlob newestBlob;

	public GUIText secondsDisplay;
	public GUIText comboDisplay;
	public GUIText bestComboDisplay;

	bool disolving;

	int comboCounter;
	int lastCombo;
	int BestCombos;

	void Start () {
	
	}

	void Update () {

		allBlobsSleeping = spawnedBlobs.All(blob => blob.IsSleeping());

		if(spawnedBlobs.Count == 0 || allBlobsSleeping)
		{
			Transform obj = Instantiate(blobPrefab, transform.position, transform.rotation) as Transform;
			ColorBlob blob = obj.GetComponent("ColorBlob") as ColorBlob;	
			// Next(1,5) yields 1 to 4, so the tag is always one of the four enum names.
			blob.Initialize(transform, ((BlobColor)random.Next(1,5)).ToString());

			if(newestBlob != null)
				newestBlob.SetControl(false);

			newestBlob = blob;
			newestBlob.SetControl(true);


			spawnedBlobs.Add(blob);
		}

		if(Time.time > nextDisolve || disolving)
		{
			bool blobsDisolved = false;

			// Dissolving blobs remove themselves from spawnedBlobs via Unsuscribe, so the loop
			// walks a copy.
			List<ColorBlob> spawnListCopy = ColorBlob.copyBlobList(spawnedBlobs);
			foreach(ColorBlob blob in spawnListCopy)
			{
				if(blob.Disolve())
				{
					blobsDisolved = true;
				}
			}

			if(blobsDisolved)
			{
				// Survivors are woken so they fall into the gaps and rebuild their connections
				// when they land.
				foreach(ColorBlob blob in spawnedBlobs)
				{
					blob.Awake();
				} 
			}

			foreach(ColorBlob blob in spawnedBlobs)
			{
				if(!blob.IsSleeping() && !blob.isControlled())
				{
					allBlobsSleeping = false;
					break;
				}
			}

			disolving = !allBlobsSleeping;

			lastCombo = comboCounter;

			if(!disolving)
				comboCounter = 0;

			nextDisolve = Time.time + tenSeconds;
		}

		// Rounded up: 3.2 seconds left shows 4.
		secondsDisplay.text = Mathf.CeilToInt(nextDisolve - Time.time).ToString();
		if(lastCombo > BestCombos) {BestCombos = lastCombo;}
		comboDisplay.text = "Last Combo : " + lastCombo;
		bestComboDisplay.text = "Best Combo : " + BestCombos;
	}

	void Unsuscribe(ColorBlob blob)
	{
		spawnedBlobs.Remove(blob);
	}

	void AddCombo()
	{
		comboCounter ++;
	}

	void PlaySound()
	{
		audio.Play();
	}
}
