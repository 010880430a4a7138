/*
 * Moves a point on the world x/y plane out of blocked areas: axis-aligned rectangles taken from
 * the children of a scene container, and circles around one dog position and every other cat.
 * ValidateCatPos fetches both sets, first pushes the point out of each containing rectangle with
 * AvoidRect, then out of any overlapping circles using the intersection helpers. It repeats on its
 * own result until nothing collides or a by-reference attempt budget runs out. Both sets are
 * cached in static fields until DestroyLists or ClearActorPosList drops them.
 * FindNonCollidingOffset reads the leftover budget to search rings around a position and returns
 * the move as a screen-space offset.
 */
using System.Collections.Generic;
using UnityEngine;
using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// All state is static and shared by every caller. The caches are filled on first use and are
    /// not refreshed when actors move, only when they are dropped.
    /// </summary>
    public static class ActorPositions
    {


        /// <summary>
        /// Radii that match mActorPosList by index. GetActorCircles always rebuilds both lists
        /// together.
        /// </summary>
        static List<float> mActorRadList;


        /// <summary>
        /// Blocker rectangles in world units; null means the next GetIllegalRects2 call rebuilds
        /// them. An empty list, which is what you get when the container is not found, stays cached
        /// as it is.
        /// </summary>
        static List<Rect> mIllegalRectList;


        /// <summary>
        /// Shifts by xoffset1/yoffset1, then scales by xscale/yscale, then shifts by
        /// xoffset2/yoffset2, in that order. Each value is read from QuickTuner with 0 or 1 passed
        /// as the second argument.
        /// </summary>
        static Vector3 VConvert( Vector3 v )
        {
            v.x += QuickTuner.Get<float>( "xoffset1", 0 );
            v.y += QuickTuner.Get<float>( "yoffset1", 0 );
            v.x *= QuickTuner.Get<float>( "xscale", 1 );
            v.y *= QuickTuner.Get<float>( "yscale", 1 );
            v.x += QuickTuner.Get<float>( "xoffset2", 0 );
            v.y += QuickTuner.Get<float>( "yoffset2", 0 );
            return v;
        }

        /**
         *  Calculate pts of intersection of two circles.
         *  Returns an empty list if the centres are too far apart to
         *    intersect, otherwise both points of intersection.
         */ 
        public static List<Vector3> CalcIntersectionPoints( Vector3 circle1, Vector3 circle2, float radius1, float radius2 )
        {
            // Flattening both centres measures distance on x/y only. Vector3 is a struct, so the
            // caller's vectors are not changed.
            circle1.z = 0;
            circle2.z = 0;
            List<Vector3> poiList = new List<Vector3>();
            Vector3 v = circle2 - circle1;
            float d = v.magnitude;

            // Both tests are strict, so tangent circles, one circle inside the other and
            // coincident centres all return an empty list. It also keeps d from ever being zero in
            // the division below.
            if( d < ( radius1 + radius2 ) && d > Mathf.Abs( radius1 - radius2 ) )
            {
                // a is the distance from circle1's centre to the chord's midpoint along the centre
                // line, and h is half the chord. Example: centres (0,0) and (8,0), both radius 5:
                // d=8, a=(64-25+25)/16=4, h=sqrt(25-16)=3, giving (4,3) and (4,-3).
                float a = ( ( d * d ) - ( radius2 * radius2 ) + ( radius1 * radius1 ) ) / ( 2.0f * d );
                float h = Mathf.Sqrt( ( radius1 * radius1 ) - ( a * a ) );
                v.Normalize();
                // Rotating the unit direction by 90 degrees gives the chord direction. Scaled by
                // h, it reaches from the midpoint to each intersection.
                Vector3 rv = new Vector3( -v.y, v.x, 0 );
                rv *= h;
                Vector3 isc = circle1 + ( v * a );

                // isc+rv is always added first. Callers that take element 0 therefore get the
                // point on the +90-degree side of the circle1-to-circle2 direction.
                poiList.Add( isc + rv );
                poiList.Add( isc - rv );
            }
            return poiList;
        } // CalcIntersectionPoints


        /**
         *  Calculate pt of intersection of a circle and a line seg.
         *  Maybe zero, one or two points.
         */
        public static List<Vector3> CalcIntersectionPoints( Vector2 circleCentre, float circleRad, Vector2 lineStart, Vector2 lineEnd )
        {
            List<Vector3> poiList = new List<Vector3>();

            // Points on the segment are lineStart + t*d. Setting their distance to the centre
            // equal to the radius gives the quadratic a*t^2 + b*t + c = 0, where t in [0,1] lies
            // on the segment.
            Vector2 d = lineEnd - lineStart;
            Vector2 f = lineStart - circleCentre;        
            float a = Vector2.Dot( d, d );
            float b = 2.0f * Vector2.Dot( f, d );
            float c = Vector2.Dot( f, f ) - circleRad * circleRad;
            float discriminant = ( b * b ) - ( 4.0f * a * c );
            if( discriminant < 0.0f )
            {
                // no intersections
            }
            else
            {
                // Example: centre (0,0), radius 1, segment (-2,0) to (2,0): a=16, b=-16, c=3,
                // discriminant 64, root 8. That gives t1=0.25 and t2=0.75, i.e. points (-1,0) and
                // (1,0).
                discriminant = Mathf.Sqrt( discriminant );

                // either solution may be on or off the lineStart
                float t1 = ( -b - discriminant ) / ( 2.0f * a );
                // With a positive, t1 is never above t2. A zero discriminant (tangent) makes them
                // equal, so the same point can be added twice. A zero-length segment makes both
                // values NaN, which fail both range tests.
                float t2 = ( -b + discriminant ) / ( 2.0f * a );

                // 3x HIT cases:
                //          -o->             --|-->  |            |  --|->
                // Impale(t1 hit,t2 hit), Poke(t1 hit,t2 miss), ExitWound(t1 miss,t2 hit)         

                if( t1 >= 0.0f && t1 <= 1.0f )
                {
                    // The Vector2 result converts implicitly to a Vector3 with z = 0.
                    poiList.Add( lineStart + d * t1 );
                }

                if( t2 >= 0.0f && t2 <= 1.0f )
                {
                    poiList.Add( lineStart + d * t2 );
                }
            }          

            return poiList;
        } // CalcIntersectionPoints

        /**
         *  Calculate pt of intersection of a circle and a rect.
         *  Maybe zero, one or two points.
         */
        public static List<Vector3> CalcIntersectionPoints( Vector3 circleCentre, float circleRad, Rect rect )
        {
            List<Vector3> poiList = new List<Vector3>();

            // All four corners start at rect.position (xMin, yMin) and get width and/or height
            // added. The edges are then walked in order around the rectangle.
            Vector2 topLeft = rect.position;
            Vector2 topRight = rect.position;
            Vector2 botRight = rect.position;
            Vector2 botLeft = rect.position;
            topRight.x += rect.width;
            botRight.x += rect.width;
            botRight.y += rect.height;
            botLeft.y += rect.height;
                    
            // Only x and y of the centre are used. A circle passing through a corner can report
            // that point once for each of the two edges meeting there.
            Vector2 circleCentre2 = (Vector2)circleCentre;
            poiList.AddRange( CalcIntersectionPoints( circleCentre2, circleRad, topLeft, topRight ) );
            poiList.AddRange( CalcIntersectionPoints( circleCentre2, circleRad, topRight, botRight ) );
            poiList.AddRange( CalcIntersectionPoints( circleCentre2, circleRad, botRight, botLeft ) );
            poiList.AddRange( CalcIntersectionPoints( circleCentre2, circleRad, botLeft, topLeft ) );

            return poiList;
        } // CalcIntersectionPoints

        /**
         *  Calculate all points of intersection of passed circles.
         */
        public static List<Vector3> CalcIntersectionPoints( List<Vector3> circleCentres, List<float> circleRads )
        {
            // Fewer than two centres leave this list empty, so zero or one circle returns no
            // points.
            List<Vector3> poiList = new List<Vector3>();

            if( circleCentres.Count == 2 )
            {
                // Two circles intersect at zero, one or two points.  At one 
                // point they merely tangent.
                return CalcIntersectionPoints( circleCentres[ 0 ], circleCentres[ 1 ], circleRads[ 0 ], circleRads[ 1 ] );

            } // if
            else if( circleCentres.Count > 2 )
            {
                // Do a brute-force loop for more-than-two circles.

                for( int i = 0 ; i < ( circleCentres.Count - 1 ) ; i++ )
                {
                    // Starting j after i visits each unordered pair of circles exactly once.
                    for( int j = i + 1 ; j < circleCentres.Count ; j++ )
                    {
                        List<Vector3> tmpLst = CalcIntersectionPoints( circleCentres[ i ], circleCentres[ j ], circleRads[ i ], circleRads[ j ] );
                        for( int k = 0 ; k < tmpLst.Count ; k++ )
                        {
                            bool inAllCircles = true;
                            for( int l = 0 ; l < circleCentres.Count ; l++ )
                            {
                                // The pair's own two circles are skipped, because their
                                // intersection lies on their edges.
                                if( i != l && j != l )
                                {
                                    float circleCentreMag = ( circleCentres[ l ] - tmpLst[ k ] ).sqrMagnitude;
                                    float circleRad = circleRads[ l ];
                                    circleRad *= circleRad;
                                    // A point strictly inside any other circle is rejected; a
                                    // point exactly on its edge is kept. The result is every
                                    // pairwise intersection that is not inside another circle, in
                                    // pair order.
                                    if( circleCentreMag < circleRad )
                                    {
                                        inAllCircles = false;
                                        break;
                                    }
                                
                                } // if

                            } // for

                            if( inAllCircles )
                            {
                                poiList.Add( tmpLst[ k ] );
                            
                            } // if

                        } // for

                    } // for

                } // for

            } // else if

            return poiList;
        } // CalcIntersectionPoints

        #region Specific functions

        /**
         *  Check the position of a cat and return a similar position that doesn't
         *    collide with any circular actor or any Rect illegal area.
         * 
         *  attemptsRemaining - recursive called on the returned pos if it
         *      collides.  This stops the recursive call this many times.
         *      Remember that the function is recursive so this may be
         *      accumulative.
         *      
         *  additionalRadius - makes returned value avoid an 
         *      additional radius.
         */
        public static Vector3 ValidateCatPos( Vector3 testPos, ref int attemptsRemaining, CatController thisCat, float additionalRadius )
        {
            // When the budget is already 0 or less, the input comes back with only z zeroed.
            Vector3 retPos = testPos;
            retPos.z = 0;

            if( attemptsRemaining > 0 )
            {
                bool stillColliding = false;
                bool reachedSpecialCases = true;
                // The budget is decremented once per call and is shared through ref across the
                // recursion. A first check that finds no collision leaves the caller's value one
                // lower; repeated collisions drive it to 0. FindNonCollidingOffset relies on this.
                attemptsRemaining--;

                // Both sets come from the caches. The circles were built from whichever thisCat
                // and additionalRadius the first caller passed, and later arguments do not change
                // them until the cache is cleared.
                List<Rect> illegalRectList = GetIllegalRects2();
                List<Vector3> actorPosList;
                List<float> actorRadList;
                GetActorCircles( out actorPosList, out actorRadList, thisCat, additionalRadius );

                // Same old routine, with rects first, then circles after (i.e. circles overwite rects) 
                List<Rect> collidingRectList = new List<Rect>();
                for( int i = 0 ; i < illegalRectList.Count ; i++ )
                {
                    Rect blockerRect = illegalRectList[ i ];
                    if( blockerRect.Contains( retPos ) )
                    {
                        collidingRectList.Add( blockerRect );

                    } // if

                } // for

                if( collidingRectList.Count > 0 )
                {
                    stillColliding = true;
                    // Each containing rectangle pushes the point in turn. A later push may move it
                    // back into an earlier rectangle; the recursive check below deals with that.
                    for( int i = 0 ; i < collidingRectList.Count ; i++ )
                    {
                        Rect collidingRect = collidingRectList[ i ];
                        retPos = AvoidRect( retPos, collidingRect );

                    } // for

                } // if

                List<Vector3> collidingCentreList = new List<Vector3>();
                List<float> collidingRadList = new List<float>();
                // Circles are tested against the position after the rectangle pushes. A point
                // exactly on a circle's edge does not count as colliding, which is why projecting
                // onto the edge ends that circle's collision.
                for( int i = 0 ; i < actorPosList.Count ; i++ )
                {
                    Vector3 actorPos = actorPosList[ i ];
                    float magnitude = ( retPos - actorPos ).sqrMagnitude;
                    float radius = actorRadList[ i ];
                    radius *= radius;
                    if( magnitude < radius )
                    {
                        collidingCentreList.Add( actorPosList[ i ] );
                        collidingRadList.Add( actorRadList[ i ] );

                    } // if

                } // for

                if( collidingCentreList.Count > 0 )
                {
                    stillColliding = true;

                    if( collidingRectList.Count > 0 )
                    {
                        if( collidingRectList.Count == 1 )
                        {
                            if( collidingCentreList.Count == 1 )
                            {
                                // Projects the point radially onto the circle's edge. Example:
                                // centre (0,0), radius 1, point (0.3,0.4) becomes (0.6,0.8). If
                                // the point equals the centre, Unity's Normalize yields a zero
                                // vector and the point stays at the centre.
                                Vector3 v = retPos - collidingCentreList[ 0 ];
                                v.Normalize();
                                v *= collidingRadList[ 0 ];
                                retPos = collidingCentreList[ 0 ] + v;

                                if( collidingRectList[ 0 ].Contains( retPos ) )
                                {
                                    // If the projected point fell back into the rectangle, it is
                                    // replaced by whichever circle/rectangle-edge intersection
                                    // lies closest to it. With no intersections the projected
                                    // point is kept.
                                    List<Vector3> poiList = CalcIntersectionPoints( collidingCentreList[ 0 ], collidingRadList[ 0 ], collidingRectList[ 0 ] );
                                    Vector3 ipoint1 = retPos;
                                    float d1 = float.MaxValue;
                                    for( int i = 0 ; i < poiList.Count ; i++ )
                                    {
                                        float d2 = ( ipoint1 - poiList[ i ] ).sqrMagnitude;
                                        if( d2 < d1 )
                                        {
                                            d1 = d2;
                                            retPos = poiList[ i ];

                                        } // if

                                    } // for

                                } // if

                            } // if
                            else if( collidingCentreList.Count > 1 )
                            {
                                // Takes the first intersection point not inside another colliding
                                // circle. If there is none, the point is left as it is for the
                                // recursive call to retry.
                                List<Vector3> poiList = CalcIntersectionPoints( collidingCentreList, collidingRadList );
                                if( poiList.Count > 0 )
                                {
                                    retPos = poiList[ 0 ];
                                }

                            } // else if
                            else
                            {
                                reachedSpecialCases = false;

                            } // else

                        } // if
                        else
                        {
                            // With two or more rectangles plus circles, only the rectangle pushes
                            // have been applied. This case reaches the warning below.
                            reachedSpecialCases = false;

                        } // else
                    
                    } // if
                    else if( collidingCentreList.Count == 1 )
                    {
                        Vector3 v = retPos - collidingCentreList[ 0 ];
                        v.Normalize();
                        v *= collidingRadList[ 0 ];
                        retPos = collidingCentreList[ 0 ] + v;

                        // Draws a red line from the new point to the circle centre; it is only
                        // visible as a debug aid.
                        Debug.DrawLine( retPos, collidingCentreList[ 0 ], Color.red );

                    } // else if
                    else if( collidingCentreList.Count > 1 )
                    {
                        List<Vector3> poiList = CalcIntersectionPoints( collidingCentreList, collidingRadList );
                        if( poiList.Count > 0 )
                        {
                            retPos = poiList[ 0 ];
                        }
                    
                    } // else if
                    else
                    {
                        reachedSpecialCases = false;

                    } // else

                } // if

                if( stillColliding )
                {
                    if( !reachedSpecialCases )
                    {
                        Debug.LogWarningFormat( "Unhandled case of {0} circles and {1} rects", collidingCentreList.Count, collidingRectList.Count );

                    }

                    // The recursion stops once a check finds no collision or the budget reaches 0.
                    // Either way the last position computed is returned.
                    retPos = ValidateCatPos( retPos, ref attemptsRemaining, thisCat, additionalRadius );

                } // if

            } // if

            return retPos;
        } // ValidateCatPos


        public static bool IsWide()
        {
            // Any aspect not listed logs an error and still returns true.
            bool flag = true;
            var aspect = AspectRatioMover.CalcClosestAspect( 0.0f );
            switch( aspect )
            {
            case AspectRatio.Landscape_16_9:
            case AspectRatio.Landscape_16_10:
                flag = true;
                break;

            case AspectRatio.Landscape_3_2:
            case AspectRatio.Landscape_4_3:
            case AspectRatio.Landscape_5_4:
                flag = false;
                break;

            default:
                Debug.LogError( "Unhandled case " + aspect );
                break;
            
            } // switch

            return flag;
        } // IsWide



        static List<Rect> GetIllegalRects2()
        {
            if( mIllegalRectList == null )
            {
                mIllegalRectList = new List<Rect>();
            
                // Wide and tall layouts use different scene containers; the choice is fixed once
                // the list is cached.
                string containerName = IsWide() ? "CatDragBlockersWide" : "CatDragBlockersTall";
                GameObject blockerRectContainer = GameObject.Find( containerName );
                if( blockerRectContainer != null )
                {
                    int childCount = blockerRectContainer.transform.childCount;
                    for( int i = 0 ; i < childCount ; i++ )
                    {
                        // Each child is read as a RectTransform, and its four world corners give
                        // the blocked area.
                        RectTransform childRectTransf = blockerRectContainer.transform.GetChild( i ) as RectTransform;
                        Vector3[] corners = new Vector3[ 4 ];
                        childRectTransf.GetWorldCorners( corners );
                        // Corners 0 and 2 are opposite corners, so their difference gives the
                        // width and height. Their z is dropped.
                        Vector3 topleft = corners[ 0 ];
                        Vector3 botright = corners[ 2 ];
                        Rect rect = new Rect( (Vector2)topleft, (Vector2)( botright - topleft ) );
                        mIllegalRectList.Add( rect );
                        
                    } // for

                } // if

            } // if

            return mIllegalRectList;
        } // GetIllegalRects2


        /// <summary>
        /// Null marks the circle cache as stale. ClearActorPosList nulls only this field, but that
        /// still makes the next call rebuild both lists.
        /// </summary>
        static List<Vector3> mActorPosList = null;
        static void GetActorCircles( out List<Vector3> actorPosList, out List<float> actorRadList, CatController thisCat, float additionalRadius )
        {
            if( mActorPosList == null )
            {
                // A fixed 2.5-unit circle sits 1 unit above the DogPos1_1 object.
                float vetRad = 2.5f;

                mActorPosList = new List<Vector3>();
                mActorRadList = new List<float>();

                Transform ptransf = CatPosLookup.GetObj( ActorPosition.DogPos1_1 );
                Vector3 ppos = ptransf.position;
                ppos.z = 0;
                ppos.y += 1.0f;
                mActorPosList.Add( ppos );
                mActorRadList.Add( vetRad );

                // Every CatController found except thisCat gets a circle of radius 0.5 +
                // additionalRadius, e.g. 1.0 when additionalRadius is 0.5. A null thisCat includes
                // all of them.
                CatController[] catArr = UnityEngine.Object.FindObjectsOfType<CatController>();
                for( int i = 0 ; i < catArr.Length ; i++ )
                {
                    CatController ctrl = catArr[ i ];
                    if( ctrl != thisCat )
                    {
                        Vector3 pos = ctrl.transform.position;
                        pos.z = 0;
                        mActorPosList.Add( pos );
                        mActorRadList.Add( 0.5f + additionalRadius );

                    } // if

                } // for

            } // if

            // The cached lists themselves are handed out, not copies, so any change a caller makes
            // would persist in the cache.
            actorPosList = mActorPosList;
            actorRadList = mActorRadList;

        } // GetActorCircles


        static Vector3 AvoidRect( Vector3 testPos, Rect rect )
        {
            Vector3 retPos = testPos;

            // xProp and yProp are the point's fraction across the rectangle, and xDiff/yDiff its
            // distance to the nearer edge on each axis. Example: rect x 0..10, y 0..4, point
            // (3,1): xDiff=3, yDiff=1. It exits downward to y=-0.01.
            float xProp = ( retPos.x - rect.xMin ) / rect.width;
            float yProp = ( retPos.y - rect.yMin ) / rect.height;
            float xDiff = ( 0.5f - Mathf.Abs( xProp - 0.5f ) ) * rect.width;
            float yDiff = ( 0.5f - Mathf.Abs( yProp - 0.5f ) ) * rect.height;
            // The point leaves through the nearer edge, with ties going to the y axis. The extra
            // 0.01 puts it just past xMin or xMax (or yMin or yMax), outside the rectangle.
            if( xDiff < yDiff )
            {
                if( xProp <= 0.5f )
                {
                    retPos.x -= ( xDiff + 0.01f );

                } // if
                else
                {
                    retPos.x += ( xDiff + 0.01f );

                } // else

            } // if
            else
            {
                if( yProp <= 0.5f )
                {
                    retPos.y -= ( yDiff + 0.01f );

                } // if
                else
                {
                    retPos.y += ( yDiff + 0.01f );

                } // else

            } // else

            return retPos;
        } // AvoidRect
        #endregion // Specific functions


        public static void DestroyLists()
        {
            // Clearing and then nulling all three makes the next query rebuild everything from the
            // scene.
            if( mActorPosList != null )
            {
                mActorPosList.Clear();
            }

            if( mActorRadList != null )
            {
                mActorRadList.Clear();
            }

            if( mIllegalRectList != null )
            {
                mIllegalRectList.Clear();
            }

            mActorPosList = null;
            mActorRadList = null;
            mIllegalRectList = null;
        } // DestroyLists


        /**
         *  Call this when the pos of non-user (dog, visitor cat etc.)
         *    changes, so that subsequent calls to move other cats avoid
         *    these positions.
         * 
         */
        public static void ClearActorPosList()
        {
            // Only positions are dropped, but GetActorCircles recreates the radius list together
            // with them.
            mActorPosList = null;
        }

        /**
         *  Where a new actor may collide with other actors, this function
         *    attempts to find x and y offsets to apply to other actors
         *    so that the new actor can fit in somewhere without collision.
         */
        public static void FindNonCollidingOffset( ActorPosition newActorPos, out float userOffsetX, out float userOffsetY )
        {
            // Searched positions must clear other cats by 0.5 extra units. Rings are 1 unit apart
            // and go out no further than 16 units.
            const float additionalRadius = 0.5f;
            const float ringPad = 1.0f;

            const float maxDist = 16;
            const float twoPI = Mathf.PI * 2;

            Transform newActorTransf = CatPosLookup.GetObj( newActorPos );
            Vector3 offsetCheckPos = newActorTransf.position;

            // With a budget of 2, a first check that finds no collision leaves 1, and a colliding
            // one recurses down to 0.
            int localAttemptsRemaining = 2;
            int maximumAttempts = localAttemptsRemaining;

            Vector3 colTestPos = ValidateCatPos( offsetCheckPos, ref localAttemptsRemaining, null, additionalRadius );

            float angleRad = 0;
            float mag = ringPad;

            // Each ring gets floor(2*pi*radius) samples, about one unit of arc apart. The 1-unit
            // ring gets 6 and the 2-unit ring gets 12.
            float angleSlice = twoPI / Mathf.Floor( ( twoPI * mag ) / ringPad );
            // The loop runs only while the last check collided, i.e. left the budget at 0.
            while( localAttemptsRemaining < ( maximumAttempts - 1 ) )
            {
                // x uses sine and y uses cosine, so angle 0 points along +y and increasing angles
                // sweep clockwise.
                float x = Mathf.Sin( angleRad ) * mag;
                float y = Mathf.Cos( angleRad ) * mag;
                Vector3 offset = new Vector3( x, y, 0 );
                Vector3 tryLocation = offsetCheckPos + offset;
                // Each candidate gets a fresh budget, so the test above reflects only this
                // candidate.
                localAttemptsRemaining = maximumAttempts;
                colTestPos = ValidateCatPos( tryLocation, ref localAttemptsRemaining, null, additionalRadius );
                angleRad += angleSlice;

                if( angleRad >= twoPI )
                {
                    angleRad = 0;
                    mag += ringPad;
                    // After the 16-unit ring the search stops even if every candidate collided.
                    if( mag > maxDist )
                    {
                        break;
                    } // if

                    angleSlice = twoPI / Mathf.Floor( ( twoPI * mag ) / ringPad );

                } // if

            } // while                    


            // A nonzero budget means the last check found no collision on its first pass. The
            // offset is the screen-pixel difference between the original and the accepted
            // position, measured through Camera.main.
            if( localAttemptsRemaining != 0 )
            {
                Vector3 screenPos = Camera.main.WorldToScreenPoint( offsetCheckPos );
                Vector3 screenPos2 = Camera.main.WorldToScreenPoint( colTestPos );
                userOffsetX = screenPos2.x - screenPos.x;
                userOffsetY = screenPos2.y - screenPos.y;

            } // if
            else
            {
                // No free spot was found within the search, so no offset is applied.
                userOffsetX = 0;
                userOffsetY = 0;

            } // else
        } // FindNonCollidingOffset
    } // class ActorPositions
} // namespace Catastrophe
