using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pooled scrolling backdrop. Elements spawn at the right edge plus an offset, drift left, and
/// return to the pool once they pass the left edge minus the same offset.
/// </summary>
public class Starfield : MonoBehaviour {

	public Sprite[] starImages;
	public Sprite[] debrisImages;
	public Sprite[] planetImages;
	
	private const int mBaseChance = 1000;
	private const int mStarChance = 350;
	private const int mDebrisChance = 25;
	private const int mPlanetChance = 5;
	
	private const int mStarfieldElementCap = 100;
	
	public static float starfieldOffset = 130; // offset of creation and destruction from screen width
	
	/// <summary>
	/// Pool invariant: indices below mFreeIndex are active and the rest are free. Each element's
	/// poolIndex must match its slot in the list.
	/// </summary>
	private List<StarfieldElement> mStarfieldPool = new List<StarfieldElement>(mStarfieldElementCap);
	private float mHalfWidth = 1024f; // using the ipad dimensions for default screen width, height
	private float mHalfHeight = 768f;
	
	private bool mRandomX;
	private int mFreeIndex;
	private int mLayer;
	
	// Use this for initialization
	void Start () {
		
		mLayer = LayerMask.NameToLayer("Starfield");
		
		// we need to update the half width and height to account for the actual screen size
		float aspect = (float)(Screen.width) / (float)(Screen.height);
		// Half-height stays at 768 and only the width follows the screen: at 16:9, mHalfWidth is
		// about 1365 and starfieldOffset about 267.
		mHalfWidth = mHalfHeight * aspect;
		starfieldOffset = 150 * aspect;
		
		// create the starfield element object pool we will use as recyclable game objects
		for (int i = 0; i < mStarfieldElementCap; ++i) {
			
			GameObject newElement = new GameObject();
			newElement.AddComponent<SpriteRenderer>();
			StarfieldElement element = newElement.AddComponent<StarfieldElement>();
			element.starfield = this;
			element.poolIndex = i;
			element.halfWidth = mHalfWidth;
			element.spriteRenderer = newElement.GetComponent<SpriteRenderer>();
			element.spriteRenderer.sortingOrder = -5;
			newElement.layer = mLayer;
			newElement.transform.parent = transform;
			newElement.SetActive(false);
			
			mStarfieldPool.Add(element);
		}
		
		mRandomX = true;
		
		// Prewarm: 1000 spawn rounds at random x fill the screen at the start, instead of it
		// starting empty and filling from the right. Each round has a 35% chance of a star, so the
		// pool cap of 100 is reached.
		for (int i = 0; i < mBaseChance; ++i) {
			
			CreatePlanets();
			CreateDebris();
			CreateStars();
		}
		
		mRandomX = false;
	}
	
	// Update is called once per frame
	void Update () {
		
		CreatePlanets();
		CreateDebris();
		CreateStars();
		
		UpdateStars();
	}
	
	/// <summary>
	/// Create stars based on chance.
	/// </summary>
	void CreateStars()
	{
		if (mFreeIndex >= mStarfieldPool.Count) {
			return;
		}
		
		// A 350 in 1000 chance per frame.
		if (Random.Range(0, mBaseChance) < mStarChance) {
			
			Sprite image = starImages[Random.Range(0, starImages.Length)];
			CreateStarfieldElement(image);
		}
	}
	
	/// <summary>
	/// Create debris based on chance.
	/// </summary>
	void CreateDebris()
	{
		if (mFreeIndex >= mStarfieldPool.Count) {
			return;
		}
		
		// A 25 in 1000 chance per frame.
		if (Random.Range(0, mBaseChance) < mDebrisChance) {
			
			Sprite image = debrisImages[Random.Range(0, debrisImages.Length)];
			CreateStarfieldElement(image);
		}
	}
	
	void CreatePlanets()
	{
	}
	
	/// <summary>
	/// Creates a new starfield element and takes it from the pool.
	/// </summary>
	/// <param name="image">Sprite image.</param>
	/// <param name="randomScale">If set to <c>true</c> scale between [.5, 2].</param>
	void CreateStarfieldElement(Sprite image, bool randomScale = false)
	{
		if (mFreeIndex >= mStarfieldPool.Count) {
			return;
		}
		
		StarfieldElement element = mStarfieldPool[mFreeIndex];
		mFreeIndex++;
		
		SpriteRenderer spriteRenderer = element.spriteRenderer;
		StarfieldElement starfieldElement = element;
		
		element.gameObject.SetActive(true);
		spriteRenderer.sprite = image;
		
		// Half the elements drift slowly and half drift fast, giving a sense of depth.
		int chance = Random.Range(0, 2);
		
		if (chance == 0) {
			
			starfieldElement.velocity = new Vector3(-0.5f, 0f, 0f);
		} else {
			
			starfieldElement.velocity = new Vector3(-2f, 0f, 0f);
		}
			
		float offset = starfieldOffset;
		
		float xPos = mHalfWidth + offset;
		
		if (mRandomX) {
			xPos = Random.Range(-mHalfWidth - offset, mHalfWidth + offset);
		}
		
		element.transform.position = new Vector3(xPos, Random.Range(-mHalfHeight - offset, mHalfHeight + offset), 0f);
		
		if (randomScale) {
			
			float unitScale = Random.Range(0.5f, 2f);
			element.transform.localScale = new Vector3(unitScale, unitScale, 1f);
		}
	}
	
	/// <summary>
	/// Releases the specified starfield element and returns it to the pool.
	/// </summary>
	/// <param name="element">Element to release.</param>
	public void ReleaseStarfieldElement(StarfieldElement element)
	{
		// hide the game object
		element.gameObject.SetActive(false);
		
		// swap the element with the last free element in the pool
		StarfieldElement swap = mStarfieldPool[mFreeIndex - 1];
		mStarfieldPool[mFreeIndex - 1] = element;
		mStarfieldPool[element.poolIndex] = swap;
		
		// set swapped and element indices
		swap.poolIndex = element.poolIndex;
		element.poolIndex = mFreeIndex - 1;
		
		mFreeIndex--;
	}
	
	/// <summary>
	/// Updates all active stars. Translates along x-axis velocity. If x position
	/// meets x-axis starfield offset criteria, release star element.
	/// </summary>
	void UpdateStars()
	{
		// The factor of 10 means a velocity of -2 moves 20 units per second.
		float dt = Time.deltaTime * 10f;
		
		float position = -mHalfWidth - starfieldOffset;
		
		// i advances only when nothing is released, because the release swaps an unvisited active
		// element into slot i.
		for (int i = 0; i < mFreeIndex; ) {
			
			Transform transform = mStarfieldPool[i].transform;
			transform.localPosition += mStarfieldPool[i].velocity * dt;
			
			if (transform.position.x < position) {
				
				ReleaseStarfieldElement(mStarfieldPool[i]);
			} else {
				
				i++;
			}
		}
	}
}
