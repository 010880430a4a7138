/*
 * Keeps a sliding window of the most recent numeric samples with a running total, minimum and
 * maximum, and draws them as a line graph in world space with a text readout. DebugGrapher owns
 * the data. In play mode it creates a hidden GameObject carrying DebugGrapherBehaviour and pushes
 * itself to it on every AddValue. The behaviour redraws in Update only when marked dirty.
 * Placement is given as 0 to 1 screen fractions, which the behaviour maps onto a fixed world
 * rectangle on its first SetData.
 */
using System.Collections.Generic;
using UnityEngine;


public class DebugGrapher
	{
		/// <summary>
		/// xMin to yMax are screen fractions from 0 to 1, with y measured upward, and numValues
		/// caps the window. valueStringFunc receives the running total and the sample count and
		/// builds the label text. Outside play mode no graphics object is made, so only the data
		/// side works.
		/// </summary>
		public DebugGrapher(float xMin, float yMin, float xMax, float yMax, int numValues, System.Func<double, int, string> valueStringFunc)
		{
			mValues = new List<double>(numValues);
			mMin = new Vector2(xMin, yMin);
			mMax = new Vector2(xMax, yMax);
			mNumValues = numValues;
			mRunningTotal = 0.0;
			// Min starts at double.MaxValue and max at double.MinValue, so the first AddValue
			// replaces both.
			mRunningMin = double.MaxValue;
			mRunningMax = double.MinValue;
			mValueStringFunc = valueStringFunc;
			
			if( Application.isPlaying )
			{
				GameObject go = new GameObject("DebugGrapher");
				mGraphics = go.AddComponent<DebugGrapherBehaviour>();
				mGraphicsActive = false;
				// The graph starts hidden; Show(true) activates it, and the behaviour's Start,
				// which builds the line, only runs once the object is active.
				mGraphics.gameObject.SetActive(mGraphicsActive);

				mGraphics.transform.position = new Vector3(0,0,-100);
			}
		}

		/// <summary>
		/// Start reads the two line colours and InitBorderLine reads the border colour, so call
		/// this before the first Show(true) and AddValue for those to take effect; the text colour
		/// is read on every GUI pass.
		/// </summary>
		public void SetColours(Color line1, Color line2, Color text, Color border)
		{
			if (mGraphics != null)
			{
				mGraphics.SetColours(line1, line2, text, border);
			}
		}

		public void ShutDown()
		{
			MonoBehaviour.Destroy(mGraphics.gameObject);
			mGraphics = null;
			mValues.Clear();
			mValues = null;
		}
		
		public void Show(bool active)
		{
			// Toggling only on change avoids repeated SetActive calls; when no graphics object
			// exists this does nothing.
			if(mGraphics != null && mGraphicsActive != active )
			{
				mGraphicsActive = active;
				mGraphics.gameObject.SetActive(mGraphicsActive);
			}
		}
	
		public void AddValue( double value )
		{
			// The new value joins the total, min and max before any trimming, so the list briefly
			// holds numValues + 1 entries. Example with numValues 3 and window [5, 9, 2]: adding 4
			// makes the total 20, then dropping 5 leaves 15 over [9, 2, 4], with max 9 and min 2
			// unchanged because 5 was neither.
			mRunningTotal += value;
			mValues.Add(value);
			mRunningMax = System.Math.Max(mRunningMax, value);
			mRunningMin = System.Math.Min(mRunningMin, value);
			
			if( mValues.Count > mNumValues )
			{
				mRunningTotal -= mValues[0];
				double old = mValues[0];
				mValues.RemoveAt(0);
				
				//If we are removing the max value, we need to find the next maximum value
				if( mRunningMax == old )
				{
					// Only the oldest value leaves, so a full rescan is needed just when it held
					// the extreme; for example, adding 1 to [9, 2, 4] drops 9 and the max rescans
					// to 4.
					mRunningMax = FindMax(mValues);
				}
				
				//If we are removing the min value, we need to find the next minimum value
				if( mRunningMin == old )
				{
					mRunningMin = FindMin(mValues);
				}
			}
			
			if( mGraphics != null )
			{
				// Hands the whole grapher over and marks the graph dirty; drawing happens later,
				// in the behaviour's Update.
				mGraphics.SetData(this);
			}
		}
		
		/// <summary>
		/// Linear scan; on an empty list it returns double.MaxValue, the same starting value the
		/// constructor uses.
		/// </summary>
		static double FindMin(List<double> values)
		{
			double ret = double.MaxValue;
			for(int i=0; i<values.Count; ++i)
			{
				if(values[i]<ret)
				{
					ret = values[i];
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Mirror of FindMin; it returns double.MinValue on an empty list.
		/// </summary>
		static double FindMax(List<double> values)
		{
			double ret = double.MinValue;
			for(int i=0; i<values.Count; ++i)
			{
				if(values[i]>ret)
				{
					ret = values[i];
				}
			}
			return ret;
		}
			
		public string AverageAsString
		{
			get
			{
				// Formatting is left to the caller's function, which gets the raw total and count
				// rather than the average.
				return mValueStringFunc( mRunningTotal, mValues.Count );
			}
		}
		
		public double Average
		{
			get
			{
				// Computed from the running total rather than by summing the list, so each read
				// takes constant time.
				return mRunningTotal / mValues.Count;
			}
		}
		
		public double MaxValue
		{
			get
			{
				return mRunningMax;
			}
		}
		
		public double MinValue
		{
			get
			{
				return mRunningMin;
			}
		}
		
		public List<double> Values
		{
			get
			{
				// Returns the live list rather than a copy; the behaviour indexes into it while
				// drawing.
				return mValues;
			}
		}
		
		public Vector3 MinScreen
		{
			get
			{
				// The Vector2 bounds are stored as Vector3 with z set to 0; only x and y are read.
				return mMin;
			}
		}
		
		public Vector3 MaxScreen
		{
			get
			{
				return mMax;
			}
		}
	
		//--------------------------------------------------------------------------
		List<double>					mValues;
		double							mRunningTotal;
		double							mRunningMin;
		double							mRunningMax;
		int								mNumValues;
		Vector3							mMin;
		Vector3							mMax;
		
		DebugGrapherBehaviour			mGraphics;
		bool							mGraphicsActive;
		System.Func<double, int, string>	mValueStringFunc;
		
	}
	
	/// <summary>
	/// Renders a DebugGrapher: a LineRenderer on this object for the samples, a child LineRenderer
	/// for the border, and two GUI labels for the text.
	/// </summary>
	public class DebugGrapherBehaviour : MonoBehaviour
	{
		public float		graphWidth = 0.02f;
		public float		borderWidth = 0.1f;
		/// <summary>
		/// This is only the initial position count; Update resizes the line to the number of
		/// samples.
		/// </summary>
		public int			lengthOfLineRenderer = 20;
		
		int					mLastVertexCount = -1;
		bool				mDirty = true;
	
		LineRenderer 		mGraphLine;
		LineRenderer		mBorderLine;
		DebugGrapher		mDebugGrapher;

		/// <summary>
		/// The full world rectangle that screen fractions map into. These values stay fixed, while
		/// the m-prefixed copies below are narrowed to the graph's own area.
		/// </summary>
		float worldMinX = -7.9f;
		float worldMaxX = 7.9f;
		float worldMinY = -4.8f;
		float worldMaxY = 5.0f;
		
		float mWorldMinX = -7.9f;
		float mWorldMaxX = 7.9f;
		float mWorldMinY = -4.8f;
		float mWorldMaxY = 5.0f;
		float zPos = -100f;

		/// <summary>
		/// Set on the first SetData so the world area is derived once; later calls leave the
		/// border-shrunk area in place.
		/// </summary>
		bool mSpaceSet = false;
		Color c1;
		Color c2;
		Color c3;
		Color textCol;
	
		void Start()
		{
			mGraphLine = gameObject.AddComponent<LineRenderer>();
			// Only the graph line is built in Start; the border waits for Update because it needs
			// the area computed in SetData.
			mGraphLine.material = new Material(Shader.Find("Particles/Alpha Blended"));
			mGraphLine.startColor = c1;
			mGraphLine.endColor = c2;
			mGraphLine.startWidth = graphWidth;
			mGraphLine.endWidth = graphWidth;
			mGraphLine.positionCount = lengthOfLineRenderer;
			mGraphLine.sortingLayerName = "DialogLayer3";
		}

		public void SetColours(Color line1, Color line2, Color text, Color border)
		{
			c1 = line1;
			c2 = line2;
			c3 = border;
			textCol = text;
		}


		void InitBorderLine()
		{
			//Create the border line
			
			GameObject borderGo = new GameObject("border");
			// Parenting the border to the graph line's object means that deactivating the grapher
			// hides both lines.
			borderGo.transform.SetParent(mGraphLine.transform);

			mBorderLine = borderGo.AddComponent<LineRenderer>();
			mBorderLine.material = new Material(Shader.Find("Particles/Additive"));
			mBorderLine.startColor = c3;
			mBorderLine.endColor = c3;
			mBorderLine.startWidth = borderWidth;
			mBorderLine.endWidth = borderWidth;
			
			mBorderLine.sortingLayerName = "DialogLayer3";
			// Eight corner points, plus the first point repeated to close the loop.
			mBorderLine.positionCount = 9;
			
			//Make a new mWorld{...} which is inside the border
			Vector3 first = new Vector3(mWorldMinX + borderWidth * 0.5f, mWorldMinY + borderWidth * 1f, zPos);
			Vector3 second = new Vector3(mWorldMinX + borderWidth * 1f, mWorldMinY + borderWidth * 0.5f, zPos);
			Vector3 third = new Vector3(mWorldMaxX - borderWidth * 1f, mWorldMinY + borderWidth * 0.5f, zPos);
			Vector3 fourth = new Vector3(mWorldMaxX - borderWidth * 0.5f, mWorldMinY + borderWidth * 1f, zPos);
			Vector3 fith = new Vector3(mWorldMaxX - borderWidth * 0.5f, mWorldMaxY - borderWidth * 1f, zPos);
			Vector3 sixth = new Vector3(mWorldMaxX - borderWidth * 1f, mWorldMaxY - borderWidth * 0.5f, zPos);
			Vector3 seventh = new Vector3(mWorldMinX + borderWidth * 1f, mWorldMaxY - borderWidth * 0.5f, zPos);
			Vector3 eight = new Vector3(mWorldMinX + borderWidth * 0.5f, mWorldMaxY - borderWidth * 1f, zPos);
			
			// Each corner is cut at 45 degrees: each point sits half a border width in from one
			// edge and a full width in from the other, giving an octagon. With borderWidth 0.1,
			// the bottom-left pair is (minX+0.05, minY+0.1) and (minX+0.1, minY+0.05).
			mBorderLine.SetPosition(0, first);
			mBorderLine.SetPosition(1, second);
			mBorderLine.SetPosition(2, third);
			mBorderLine.SetPosition(3, fourth);
			mBorderLine.SetPosition(4, fith);
			mBorderLine.SetPosition(5, sixth);
			mBorderLine.SetPosition(6, seventh);
			mBorderLine.SetPosition(7, eight);
			mBorderLine.SetPosition(8, first);

			//Cut off a small amount (picked as random) from the edges so the graph does not go into the border
			mWorldMinX += borderWidth * 2.0f;
			// Shrinking by two border widths per side, 0.2 each with the default 0.1, leaves the
			// plot area inside the border points, which sit at most one width in.
			mWorldMinY += borderWidth * 2.0f;
			mWorldMaxX -= borderWidth * 2.0f;
			mWorldMaxY -= borderWidth * 2.0f;
		}

		void Update()
		{
			// Runs only after SetData has supplied data and Start has created the line; the dirty
			// flag limits rebuilding to frames that follow a new value.
			if( mDebugGrapher != null && mDirty && mGraphLine != null )
			{
				if( mBorderLine == null )
				{
					// Built lazily here because it depends on the area set by the first SetData;
					// its shrink of the m-prefixed bounds happens only once.
					InitBorderLine();
				}
				
				mDirty = false;
				int numVertices = mDebugGrapher.Values.Count;
				if( mLastVertexCount != numVertices )
				{
					mLastVertexCount = numVertices;
					mGraphLine.positionCount = numVertices;
				}
				// Equal min and max would make the scale below divide by zero, so a flat series is
				// drawn at mid-height.
				if( mDebugGrapher.MinValue == mDebugGrapher.MaxValue )
				{
					//If there is no range of values to graph, just show it as a horizontal line
					for( int i=0; i<numVertices; ++i )
					{
						// x runs from mWorldMinX to just short of mWorldMaxX; with 4 samples the
						// fractions are 0, 0.25, 0.5 and 0.75.
						float x = Mathf.Lerp(mWorldMinX, mWorldMaxX, ((float)i)/numVertices);
						float y = Mathf.Lerp(mWorldMinY, mWorldMaxY, 0.5f);
						Vector3 v = new Vector3( x, y, zPos );
						mGraphLine.SetPosition(i, v);
					} 
				}
				else
				{
					double valueRange = 1.0/(mDebugGrapher.MaxValue - mDebugGrapher.MinValue);
					for( int i=0; i<numVertices; ++i )
					{
						float x = Mathf.Lerp(mWorldMinX, mWorldMaxX, ((float)i)/numVertices);
						// y is the value normalised to 0..1 across the window's range; with min 2
						// and max 10, the value 6 gives 0.5 and lands at mid-height.
						float y = Mathf.Lerp(mWorldMinY, mWorldMaxY, (float)(valueRange*(mDebugGrapher.Values[i] - mDebugGrapher.MinValue)));
						Vector3 v = new Vector3( x, y, zPos );
						mGraphLine.SetPosition(i, v);
					}
				}
			}
		}

		public void OnGUI()
		{
			if(mDebugGrapher != null)
			{
				var style = new GUIStyle(GUI.skin.label);
				// Font size scales with screen height, for example 54 pixels on a 1080-pixel-high
				// screen.
				style.fontSize = Screen.height / 20;
				style.normal.textColor = Color.black;
				style.alignment = TextAnchor.MiddleCenter;


				// GUI coordinates grow downward, so the top edge is height × (1 − MaxScreen.y);
				// with MaxScreen.y 0.9 on a 1000-pixel-high screen the label starts 100 pixels
				// from the top.
				Rect r = new Rect( mDebugGrapher.MinScreen.x * Screen.width, Screen.height * (1.0f-mDebugGrapher.MaxScreen.y), 
				                  	(mDebugGrapher.MaxScreen.x - mDebugGrapher.MinScreen.x) * Screen.width, 
				                  	Screen.height * (mDebugGrapher.MaxScreen.y - mDebugGrapher.MinScreen.y));
				GUI.Label( r, mDebugGrapher.AverageAsString, style );

				// The label is drawn twice: first in black, then in the text colour with the
				// rect's top-left moved up and left by 2 pixels, so the black copy shows as a
				// shadow.
				r.min += new Vector2(-2, -2);
				style.normal.textColor = textCol;

				GUI.Label( r, mDebugGrapher.AverageAsString, style );
			}
		}
		public void SetData(DebugGrapher debugGrapher)
		{
			mDebugGrapher = debugGrapher;
			mDirty = true;

			if (!mSpaceSet)
			{
				mSpaceSet = true;

				// Maps screen fractions linearly into the fixed world rectangle; for example,
				// MinScreen.x 0.5 gives −7.9 + 15.8 × 0.5 = 0.
				mWorldMinX = worldMinX + (worldMaxX - worldMinX) * debugGrapher.MinScreen.x;
				mWorldMinY = worldMinY + (worldMaxY - worldMinY) * debugGrapher.MinScreen.y;
				mWorldMaxX = worldMinX + (worldMaxX - worldMinX) * debugGrapher.MaxScreen.x;
				mWorldMaxY = worldMinY + (worldMaxY - worldMinY) * debugGrapher.MaxScreen.y;
			}
		}
	
	}
