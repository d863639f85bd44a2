/*
 * Drives one falling block: it takes its colour from its tag, steps down on a timer with player
 * nudges, and sleeps once it lands on a sleeping blob. On the next physics step it gathers
 * same-tag neighbours by short raycasts, merges connection lists through CountBlobs and
 * SetConnectedBlobs, and shares the result, whose first entry becomes bossBlob. Disolve removes
 * large groups, and Awake resets a blob so it falls again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorBlob : MonoBehaviour {

	float nextDescent;
	Color color = Color.magenta;
	public float autoDescentInterval = 1.0f;

	public Transform spawner;
	public Transform explosionPrefab;

	bool isSleeping;
	bool justAsleep;

	List<ColorBlob>	provisoryConnectedBlobs = new List<ColorBlob>();
	List<ColorBlob> connectedBlobs = new List<ColorBlob>();

	ColorBlob bossBlob;

	Vector3 moveDirection;
	bool canControl;

	float raycastDistance = 0.66f;

	/// <summary>
	/// Disolve fires only when connectedBlobs holds more than this, so four entries or more.
	/// </summary>
	int disolveThreshold = 3;

	public bool IsSleeping()
	{
		return isSleeping;
	}

	void Start () {
	
		if(tag == "RedBlob") color = Color.red;
		if(tag == "GreenBlob") color = Color.green;
		if(tag == "BlueBlob") color = Color.blue;
		if(tag == "YellowBlob") color = Color.yellow;
		// Bound blobs start asleep, so falling blobs can land on them.
		if(tag == "Bound")
		{
			color = Color.white;
			isSleeping = true;	
		}

		renderer.material.color = color;
	}

	void FixedUpdate () {
	
		RaycastHit hitDown;
		RaycastHit hitLeft;
		RaycastHit hitRight;
		RaycastHit hitUp;

		// Runs once, on the step after landing, since justAsleep is set further down after this
		// block.
		if(isSleeping && justAsleep)
		{
			// This blob goes first, so index 0, and so bossBlob for the lists it passes on, is
			// this blob.
			provisoryConnectedBlobs.Add(this);

			if(Physics.Raycast(transform.position, -Vector3.up, out hitDown, raycastDistance))
				if(hitDown.collider.tag == transform.tag)
					provisoryConnectedBlobs.Add(hitDown.collider.GetComponent("ColorBlob") as ColorBlob);
			if(Physics.Raycast(transform.position, Vector3.up, out hitUp, raycastDistance))
			{
				if(hitUp.collider.tag == transform.tag)
					provisoryConnectedBlobs.Add(hitUp.collider.GetComponent("ColorBlob") as ColorBlob);

				// A landed blob touching a Finish object above it reloads the first scene.
				if(hitUp.collider.tag == "Finish")
					Application.LoadLevel(0);
			}

			if(Physics.Raycast(transform.position, -Vector3.right, out hitLeft, raycastDistance))
				if(hitLeft.collider.tag == transform.tag)
					provisoryConnectedBlobs.Add(hitLeft.collider.GetComponent("ColorBlob") as ColorBlob);
			if(Physics.Raycast(transform.position, Vector3.right, out hitRight, raycastDistance))
				if(hitRight.collider.tag == transform.tag)
					provisoryConnectedBlobs.Add(hitRight.collider.GetComponent("ColorBlob") as ColorBlob);

			justAsleep = false;

			foreach(ColorBlob blob in provisoryConnectedBlobs)
			{
				blob.CountBlobs(copyBlobList(provisoryConnectedBlobs));
			}

			foreach(ColorBlob blob in connectedBlobs)
			{
				blob.SetConnectedBlobs(connectedBlobs);
			}
			print("in Update : " + name + " final connections: " + connectedBlobs.Count);
		}

		RaycastHit hit;
		if(Physics.Raycast(transform.position, -Vector3.up, out hit, raycastDistance) && !isSleeping)
		{	
			ColorBlob otherBlob = hit.collider.GetComponent("ColorBlob") as ColorBlob;
			if(otherBlob.isSleeping)
			{
				isSleeping = true;
				justAsleep = true;
			}
				
		}
		
		if(!isSleeping)
		{
			if(canControl)
			{
				if(Input.GetButton("Up") || Input.GetButton("Down"))
					moveDirection.y = -1;
				if(Input.GetButtonDown("Left"))
					moveDirection.x = -1;
				if(Input.GetButtonDown("Right"))
					moveDirection.x = 1;
			}
		
			float descentInter;

			// Holding Up or Down divides the step interval by five: 1.0 becomes 0.2 seconds.
			if(moveDirection.y < 0) descentInter = autoDescentInterval/5;
			else descentInter = autoDescentInterval;
		
			moveDirection.y = 0;

			if(Time.time > nextDescent)
			{
				transform.Translate(0, -1, 0);
				nextDescent = Time.time + descentInter;
			}

			// Sideways moves are dropped when anything lies within raycastDistance on that side.
			if(Physics.Raycast(transform.position, -Vector3.right, out hitLeft, raycastDistance) && moveDirection.x < 0)
			{
				moveDirection.x = 0;
			}
			if(Physics.Raycast(transform.position, Vector3.right, out hitRight, raycastDistance) && moveDirection.x > 0)
			{
				moveDirection.x = 0;
			}

			transform.Translate(moveDirection.normalized);
			moveDirection = Vector3.zero;
		}


	}
	

	/// <summary>
	/// Adds each of this blob's connections missing from the shared list, recurses into those newly
	/// found, then hands the grown list to its first entry, whose connections absorb it.
	/// </summary>
	public void CountBlobs(List<ColorBlob> pConnectedBlobs)
	{
		List<ColorBlob> newBlobs = new List<ColorBlob>();

		foreach(ColorBlob blob in connectedBlobs)
		{
			if(!pConnectedBlobs.Contains(blob))
			{
				pConnectedBlobs.Add(blob);
				newBlobs.Add(blob);
			}
		}

		foreach(ColorBlob blob in newBlobs)
		{	
			blob.CountBlobs(connectedBlobs);
		}

		pConnectedBlobs[0].SetConnectedBlobs(pConnectedBlobs);
	}

	public void SetConnectedBlobs(List<ColorBlob> pConnectedBlobs)
	{
		// The first entry is taken as boss; entries are merged without duplicates.
		bossBlob = pConnectedBlobs[0];
		foreach(ColorBlob blob in pConnectedBlobs)
		{
			if(!connectedBlobs.Contains(blob))
				connectedBlobs.Add(blob);
		}
	}

	public void Initialize(Transform pSpawner, string pTag)
	{
		spawner = pSpawner;
		tag = pTag;
	}

	public static List<ColorBlob> copyBlobList(List<ColorBlob> blobListTocopy)
	{
		return new List<ColorBlob>(blobListTocopy);
	}

	public void setMoveDirection(Vector3 newDirection)
	{
		moveDirection = newDirection;
	}

	public bool Disolve()
	{
		if(connectedBlobs.Count > disolveThreshold)
		{	
			// Only the boss sends AddCombo, so a group adds one combo step however many blobs it
			// holds.
			if(bossBlob.gameObject == gameObject)
				spawner.SendMessage("AddCombo");
		
			spawner.SendMessage("Unsuscribe", this);
			spawner.SendMessage("PlaySound");
			Object obj = Instantiate(explosionPrefab, transform.position, transform.rotation);
			(obj as Transform).particleSystem.startColor = color;
			Destroy(gameObject);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Public and also called by the spawner after a dissolve, it clears the sleep state and
	/// connections so the blob falls and reconnects on its next landing.
	/// </summary>
	public void Awake()
	{
		isSleeping = false;
		provisoryConnectedBlobs.Clear();
		connectedBlobs.Clear();
		bossBlob = null;
	}

	public void SetControl(bool pCanControl)
	{
		canControl = pCanControl;
	}

	public bool isControlled()
	{
		return canControl;
	}
}
