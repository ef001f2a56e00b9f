namespace TeldeTix.Mobile
{
	using System;
	using UnityEngine;
	public class Calc
	{
		private static float opacityTime = 1.5f;
        private static readonly FontProvider defaultFontProvider = new DinFontProvider();

		public static Rect RectToGUI(Rect screenRect) 
		{
			// Turns y measured from the bottom into y measured from the top, or back again.
			// Example: a height of 800, y of 100 and a rect height of 50 give 650.
			screenRect.y = TeldeTix.Screen.Height-screenRect.y-screenRect.height;
			return screenRect;
		}
		
		public static Rect GUIToRect(Rect screenRect) 
		{
			screenRect.y = TeldeTix.Screen.Height-screenRect.y-screenRect.height;
			return screenRect;
		}
		
		
		public enum Align {
			TopLeft,
			TopCenter,
			TopRight,
			CenterLeft,
			CenterCenter,
			CenterRight,
			BottomLeft,
			BottomCenter,
			BottomRight
		};
		
		public static Rect ShrinkRect(Rect screenRect, float amount) 
		{
			screenRect.y += amount; //move down
			screenRect.height -= 2*amount; //height change down and up
			screenRect.x += amount; //move right
			screenRect.width -= 2*amount; //width change right and left
			return screenRect;
		}
		
		public static Rect ShrinkRectToFitBelow(Rect moveThisRect, Rect referenceRect) 
		{
			moveThisRect.height = referenceRect.y - moveThisRect.y;
			return moveThisRect;
		}
		
		public static float TargetOpacity(float currentOpacity, float targetOpacity)
		{
			// The step per frame is sized so a full change from 0 to 1 takes opacityTime seconds,
			// 1.5 by default.
			float targetChange = Time.deltaTime/opacityTime;
			// The value snaps to the target once it is within one step, so it never overshoots.
			if(Mathf.Abs(currentOpacity-targetOpacity) < targetChange)
			{
				return targetOpacity;
			}
			if(currentOpacity < targetOpacity)
			{
				currentOpacity += targetChange;
			}
			else if(currentOpacity > targetOpacity)
			{
				currentOpacity -= targetChange;
			}
			return currentOpacity;
		}
		
		public static Rect SizeRectInRect(Rect referenceRect, float percentWidth, float percentHeight, Align theAlign, Vector2 alignMargin, float ratio, bool guiRect)
		{
			float newWidth = referenceRect.width * percentWidth;
			float newHeight = referenceRect.height * percentHeight;
			// A ratio of 0 or less keeps the sizes as given; otherwise the longer side is cut to
			// width over height equal to ratio.
			float currentRatio = newWidth/newHeight;
			if(ratio > 0)
			{				
				if(currentRatio > ratio)
				{
					newWidth = ratio * newHeight;
				}
				else
				{
					newHeight = newWidth/ratio;
				}
			}
			return AlignRectInRect(new Rect(0,0, newWidth,newHeight),referenceRect,theAlign,alignMargin, guiRect);
		}
		
		public static Rect AlignRectInRect(Rect moveThisRect, Rect referenceRect, Align theAlign, Vector2 alignMargin, bool guiRect) {
			// The alignment is worked out with y measured from the bottom, so top alignment uses
			// the high y; GUI rects are flipped before and after.
			if (guiRect) {
				referenceRect = GUIToRect(referenceRect);
			}
			switch(theAlign)
			{
			case Align.TopLeft:
			case Align.TopCenter:
			case Align.TopRight:
				moveThisRect.y = (referenceRect.y + referenceRect.height) - moveThisRect.height - alignMargin.y;
				break;
			case Align.CenterLeft:
			case Align.CenterCenter:
			case Align.CenterRight:
				moveThisRect.y = referenceRect.y + ((referenceRect.height - moveThisRect.height)/2) + alignMargin.y;
				break;
			default:
				moveThisRect.y = referenceRect.y + alignMargin.y;
				break;
			}
			switch(theAlign)
			{
			case Align.TopLeft:
			case Align.CenterLeft:
			case Align.BottomLeft:
				moveThisRect.x = referenceRect.x + alignMargin.x;
				break;
			case Align.TopCenter:
			case Align.CenterCenter:
			case Align.BottomCenter:
				moveThisRect.x = referenceRect.x + ((referenceRect.width - moveThisRect.width)/2) + alignMargin.x;
				break;
			default:
				// The margin counts inward from the right edge.
				moveThisRect.x = referenceRect.x + referenceRect.width - moveThisRect.width - alignMargin.x;
				break;
			}
			if (guiRect) {
				moveThisRect = RectToGUI(moveThisRect);
			}
			return moveThisRect;
		}
		
		public static Rect GUIPlaceBelow(Rect moveThisGUIRect, Rect referenceGUIRect, float textMargin) 
		{
			moveThisGUIRect.y = referenceGUIRect.y + referenceGUIRect.height + textMargin;
			return moveThisGUIRect;
		}		
		
		public static string GetTimeLabel(int seconds)
		{
			int s = seconds%60;
			// Example: 3725 seconds gives 01:02:05; 125 gives 02:05; 45 gives 45s.
			int m = (seconds%(60*60))/60;
			int h = seconds/(60*60);
			
			string label = String.Empty;
			if(h > 0)
			{
				label = string.Format("{0:00}:{1:00}:{2:00}",h,m,s);
			}
			else if(m > 0)
			{
				label = string.Format("{0:00}:{1:00}",m,s);
			}
			else
			{
				label = string.Format("{0}s",s);
			}
			return label;
		}
		
		public static string GetAudioTimeLabel(int seconds)
		{
			int s = seconds%60;
			// Minutes are not wrapped at an hour: 3725 seconds gives 62:05.
			int m = seconds/60;
			
			return string.Format("{0:00}:{1:00}",m,s);
		}
		
		public static string GetPrecisionString(int precision)
		{
			// The text starts with a colon so it can follow an index inside a format item.
			// Example: 2 gives ":0.00".
			string format= ":0";
			if(precision <= 0)
			{
				return format;
			}
			format += ".";
			for(int i=0;i<precision;i++)
			{
				format += "0";
			}
			return format;
		}
		
		public static Rect PictureStandardWidth(Rect pictureRect, Texture picture)
		{
			float textureRatio = (float)picture.width/(float)picture.height;
			pictureRect.width = pictureRect.height * textureRatio;
			return pictureRect;
		}
		
		public static Rect PictureStandardHeight(Rect pictureRect, Texture picture)
		{
			float textureRatio = (float)picture.width/(float)picture.height;
			pictureRect.height = pictureRect.width/textureRatio;
			return pictureRect;
		}

		public static float RoundTenths(float theNum) {
			// The cast to int cuts toward zero, so negative values round toward zero. Example:
			// -0.26 gives -0.2.
			return (((int)((theNum*10)+.5))/10f);
		}
		
		public static float RoundHundredths(float theNum) {
			return (((int)((theNum*100)+.5))/100f);
		}	
		
		public static float RoundTenthsToHalf(float theNum) {
			// Example: 3.3 gives 3.5, 3.8 gives 4 and 3.2 gives 3.
			float decimalPortion = theNum - Mathf.Floor(theNum);
			if(decimalPortion < .25f) {
				decimalPortion = 0;
			}
			else if(decimalPortion < .75) {
				decimalPortion = .5f;
			}
			else {
				decimalPortion = 1;
			}
			return Mathf.Floor(theNum) + decimalPortion;
		}
		
		
		//forces input values to the nearest .5
		public static float RoundToPoint5(float newValue) {
			newValue = Mathf.Floor(2*newValue + 0.5f);
			newValue /= 2;
			return newValue;
		}
		
		
	public static bool MouseInRect(Rect inRect)
	{
	    Vector2 mousePos = TeldeTix.Screen.Input.MousePosition;
	    // Mouse y is measured from the bottom, so it is flipped to GUI space before the test.
	    // Points on the border count as outside.
	    mousePos.y = TeldeTix.Screen.Height-mousePos.y;
	    if(mousePos.x > inRect.x && mousePos.x < inRect.x + inRect.width && mousePos.y > inRect.y && mousePos.y < inRect.y + inRect.height)
	    {
	      return true;
	    }
	    return false;
	}

        /// <summary>
        /// Determines whether the two bounding boxes intersect, with strict inequality. This means, for example, that
        /// they are not intersecting if their union is a 1-dimensional line or a 0-dimensional point. Also, a point
        /// does not "intersect" itself.
        /// </summary>
        public static bool RectsIntersectStrict(Rect first, Rect second)
        {
            return !(second.x > first.x + first.width
                || second.x + second.width < first.x
                || second.y > first.y + first.height
                || second.y + second.height < first.y);
        }

        /// <summary>
        /// Determines whether the two bounding boxes intersect, with non-strict inequality. This means, for example, that
        /// they are intersecting if their union is a 1-dimensional line or a 0-dimensional point. Also, a point
        /// "intersects" itself.
        /// </summary>
        public static bool RectsIntersect(Rect first, Rect second)
        {
            return !(second.x >= first.x + first.width
                     || second.x + second.width <= first.x
                     || second.y >= first.y + first.height
                     || second.y + second.height <= first.y);
        }

        /// <summary>
        /// Get the expected size of the specified text (for the specified GUIStyle, if word wrapping is set, for
        /// the specified width). The input text may have user-specified CR/LF characters as well (these badly-named
        /// escape sequences could represent one or more new-lines, depending on the platform).
        /// </summary>
        public static Vector2 CalcSize(string text, GUIStyle style, float forWidth, out int lineCount)
        {
            Vector2 size = new Vector2(0, 0);
            lineCount = 0;

            if (style.wordWrap)
            {
                // First, measure the text temporarily without word wrapping
                style.wordWrap = false;

                // However, we may have added some padding, and we're really interested in knowing
                // how the box fits on the screen.. we store the padding, set it to 0, use the box to fit
                // the text, and then reset the padding to the original value
                RectOffset padding = new RectOffset();
                padding.left = style.padding.left;
                padding.right = style.padding.right;
                padding.top = style.padding.top;
                padding.bottom = style.padding.bottom;

                // Padding is cleared so only the text width counts against forWidth; it is put
                // back after the loop, so the style is left as it was given.
                style.padding = new RectOffset();
                
                int lineStart = 0;
                int lineLength = text.Length;

                Vector2 lineSize = new Vector2(float.MaxValue, 0);
                // Greedy line breaking: try the whole rest, then step back to the last space until
                // it fits. An empty text yields size zero and lineCount 0.
                while (lineLength > 0)
                {
                    var testline = text.Substring(lineStart, lineLength);
                    lineSize = style.CalcSize(new GUIContent(testline));

                    // If a single word is wider than forWidth, no space is found, lineLength drops
                    // to 0 and the loop ends, so the rest of the text is not measured.
                    if (lineSize.x > forWidth)
                    {
                        lineLength--;
                        for (; lineLength > 0; lineLength--)
                        {
                            // The break leaves lineLength just past the space, so the space stays
                            // on the current line and the next line starts after it.
                            if (text[lineStart + lineLength -1 ] == ' ') {
                                // found a space, let's end it here
                                break; // for
                            }
                        }
                    }
                    else
                    {
                        size.y += lineSize.y;
                        lineCount++;

                        if (lineSize.x > size.x)
                            size.x = lineSize.x;

                        lineStart += lineLength;
                        lineLength = text.Length - lineStart;
                    }
                }
                
                // Restore the original values..
                style.wordWrap = true;
                style.padding = padding;
            }
            else
            {
                size.y = style.CalcHeight(new GUIContent(text), forWidth);
                size.x = forWidth;
            }

            return size;
        }

        public static Vector2 CalcSize(
            GUIStyle style,
            FontProvider fontProvider,
            GUIContent guiContent,
            Vector2 sizeToFit,
            int originalFontSize,
            out int actualFontSize)
        {
            var size = style.CalcSize(guiContent);
            actualFontSize = originalFontSize;

            // A sizeToFit.y of 0 or less means no height limit; only the width is checked then.
            if ((size.x > sizeToFit.x) || ((size.y > sizeToFit.y) && (sizeToFit.y > 0)))
            {
                // the content does NOT fit. we must shrink it to fit on menu!
                var contentWithoutImage = new GUIContent(guiContent.text);

                if ((size.x > sizeToFit.x) && (style.wordWrap))
                {
                    size.x = sizeToFit.x;

                    // calculate new height for given width
                    size.y = style.CalcHeight(contentWithoutImage, size.x);
                }


                if ((size.x > sizeToFit.x) || ((size.y > sizeToFit.y) && (sizeToFit.y > 0)))
                {
                    // one more check
                    float aspectRatio;
                    if (guiContent.image != null)
                    {
                        aspectRatio = (float)guiContent.image.width/(float)guiContent.image.height;
                    }
                    else
                    {
                        aspectRatio = 0;
                    }

                    // The style is changed in place: stretching is turned on only when there is an
                    // image, so callers sharing this style see the change.
                    if (aspectRatio > 0)
                    {
                        // even if there's an image, we need to stretch the button to fit
                        style.stretchWidth = true;
                        style.stretchHeight = true;
                    }
                    else
                    {
                        style.stretchWidth = false;
                        style.stretchHeight = false;
                    }

                    // we should start from the current font, not the very beginning..
                    // it should already be one size smaller than the maximum
                    var fontSizeIndex = fontProvider.FindClosestFontSizeIndex(originalFontSize);

                    // The closest index is the smallest cached size at or above originalFontSize,
                    // so one step down gives the first size that is actually smaller. Example: 17
                    // finds 18 at index 9, and the search starts at 16.
                    if (fontSizeIndex > 0)
                    {
                        fontSizeIndex--;
                    }

                    // Walks down to smaller fonts until both limits hold; if none fits, the loop
                    // ends at -1 and the smallest size is reported.
                    while (fontSizeIndex >= 0)
                    {
                        // try to find a font that fits
                        style.font = fontProvider.GetFontByFontSizeIndex(fontSizeIndex);

                        // need to recalculate these to get the new proper values
                        size = style.CalcSize(contentWithoutImage);

                        if ((size.x > sizeToFit.x) && (style.wordWrap))
                        {
                            size.x = sizeToFit.x;

                            // calculate new height for given width
                            size.y = style.CalcHeight(contentWithoutImage, size.x);
                        }

                        if (aspectRatio > 0)
                        {
                            // Example: an image ratio of 2 and a text height of 20 add 40 to the
                            // width.
                            size.x = size.x + (aspectRatio * size.y);
                        }

                        if ((size.x <= sizeToFit.x) && ((size.y <= sizeToFit.y) || (sizeToFit.y <= 0)))
                            break; // while

                        fontSizeIndex--;
                    }

                    // When the loop runs out, style.font stays set to the smallest font and the
                    // returned size is the one that still did not fit.
                    actualFontSize = fontProvider.GetFontSize(fontSizeIndex >= 0 ? fontSizeIndex : 0);
                }
            }

            return size;
        }

        public static Vector2 CalcSize(
            GUIStyle style,
            FontProvider fontProvider,
            string text,
            Vector2 sizeToFit,
            int originalFontSize,
            out int actualFontSize)
        {
            return CalcSize(style, fontProvider, new GUIContent(text), sizeToFit, originalFontSize, out actualFontSize);
        }

        public static FontProvider DefaultFontProvider
        {
            get
            {
                return defaultFontProvider;
            }
        }

        public static Vector2 CalcSize(
            GUIStyle style,
            GUIContent guiContent,
            Vector2 sizeToFit,
            int originalFontSize,
            out int actualFontSize)
        {
            return CalcSize(style, defaultFontProvider, guiContent, sizeToFit, originalFontSize, out actualFontSize);
        }

        public static Vector2 CalcSize(GUIStyle style, string text, Vector2 sizeToFit, int originalFontSize, out int actualFontSize)
        {
            return CalcSize(style, defaultFontProvider, new GUIContent(text), sizeToFit, originalFontSize, out actualFontSize);
        }

        public static void RoundRectParameters(ref Rect rect)
        {
            rect.x = Mathf.Round(rect.x);
            rect.y = Mathf.Round(rect.y);
            rect.width = Mathf.Round(rect.width);
            rect.height = Mathf.Round(rect.height);
        }

        public struct GraphAxis
        {
            public float min;
            public float max;
            public int numLabels;
            public float increment;

            public override string ToString()
            {
                return string.Format("{{ min: {0}, max: {1}, numLabels: {2}, increment: {3} }}",
                    min, max, numLabels, increment);
            }
        }

        /// <summary>
        /// Calculate the actual min and max range for the axis, and the separation (in units) between each label, given
        /// the real min and max desired on the axis and the number of labels present. Set the locked increment to a value
        /// other than 0 to ensure the resulting graph separator spacing is always this value or a multiple of it.
        /// </summary>
        public static GraphAxis GetGraphAxisParams(float realMin, float realMax, int numLabelsDesired, float lockToIncrement = 0)
        {
            GraphAxis result = new GraphAxis();
            float ampliture = realMax - realMin;

            // A zero range or fewer than two labels returns an all-zero axis, with increment 0 and
            // numLabels 0.
            if (!Mathf.Approximately(ampliture, 0) && numLabelsDesired > 1)
            {
                int numGaps = numLabelsDesired - 1;
                float normalizedAmplitude = ampliture/((float)numGaps);
                int magnitude = Mathf.FloorToInt(Mathf.Log10(normalizedAmplitude));

                // The gap is scaled to the range 1 to 10 and then rounded up to a step of 1, 2,
                // 2.5, 5 or 10. Example: 0 to 100 with 6 labels gives 20 per gap, magnitude 1, and
                // a step of 2, so the increment is 20.
                float rangeSize = Mathf.Ceil(normalizedAmplitude/Mathf.Pow(10, magnitude));

                bool moreThanTenth = false;
                // 2.5 is only allowed when the gap is 10 or more, so that steps below 10 never get
                // an extra decimal place, such as 0.25.
                if (magnitude > 0)
                {
                    moreThanTenth = true;
                }

                if (rangeSize <= 1.0)
                {
                    rangeSize = 1.0f;
                }
                else if (rangeSize <= 2.0)
                {
                    rangeSize = 2.0f;
                }
                else if (moreThanTenth && rangeSize <= 2.5)
                {
                    rangeSize = 2.5f;
                }
                else if (rangeSize <= 5)
                {
                    rangeSize = 5.0f;
                }
                else
                {
                    rangeSize = 10;
                }

                normalizedAmplitude = rangeSize*Mathf.Pow(10, magnitude);

                // Min and max are pushed outward to whole increments, so the axis always covers
                // the real range.
                result.min = Mathf.FloorToInt(realMin/normalizedAmplitude) * normalizedAmplitude;
                result.max = Mathf.CeilToInt(realMax/normalizedAmplitude) * normalizedAmplitude;
                result.increment = normalizedAmplitude;

                // Both ends are moved outward to multiples of the lock value, and the increment
                // becomes that value in place of the computed one.
                if (lockToIncrement != 0.0f)
                {
                    if ((result.min % lockToIncrement) != 0.0f)
                    {
                        var desiredNumLabels = Mathf.FloorToInt(result.min/lockToIncrement);
                        result.min = ((float)desiredNumLabels)*lockToIncrement;
                    }

                    if ((result.max % lockToIncrement) != 0.0f)
                    {
                        var desiredNumLabels = Mathf.CeilToInt(result.max/lockToIncrement);
                        result.max = ((float)desiredNumLabels)*lockToIncrement;
                    }

                    result.increment = lockToIncrement;
                }

                // Adjust the number of labels
                numGaps = Mathf.CeilToInt((result.max - result.min)/result.increment);
                result.numLabels = numGaps + 1;
            }

            return result;
        }

        /// <summary>
        /// Check whether the line defined by the two points intersects the bounding rectangle. If exactly one intersection
        /// is found, firstIntersectionPoint is set to the point (it is not changed otherwise). If exactly two intersections
        /// are found, firstIntersectionPoint is set to the first one and secondIntersectionPoint
        /// is set to the second one.
        /// </summary>
        /// <returns>The number of intersections that were found.</returns>
        public static int CheckLineIntersectsWithRect(Vector2 firstPoint, Vector2 secondPoint, Rect rect,
            out Vector2 firstIntersectionPoint, out Vector2 secondIntersectionPoint)
        {
            int intersections = 0;
            // float.MinValue in both coordinates marks a point that was not found.
            Vector2 dummy = new Vector2(float.MinValue, float.MinValue);
            firstIntersectionPoint = dummy;
            secondIntersectionPoint = firstIntersectionPoint;

            // Non-vertical lines use y = m*x + b; the left and right edges are tried first, then
            // the bottom and top, until two points are found.
            if (!Mathf.Approximately(firstPoint.x, secondPoint.x))
            {
                var m = (firstPoint.y - secondPoint.y)/(firstPoint.x - secondPoint.x);
                var b = firstPoint.y - m*firstPoint.x;

                Vector2 intersection = firstIntersectionPoint;
                intersection.x = rect.x;
                intersection.y = m * intersection.x + b;
                // A line through a corner matches both a side edge and a top or bottom edge; the
                // check of the count below 2 stops a third hit.
                if (intersection.y <= (rect.y + rect.height) && intersection.y >= (rect.y))
                {
                    intersections++;
                    firstIntersectionPoint = intersection;
                }

                intersection.x = rect.x + rect.width;
                intersection.y = m * intersection.x + b;
                if (intersection.y <= (rect.y + rect.height) && intersection.y >= (rect.y))
                {
                    if (intersections > 0)
                    {
                        secondIntersectionPoint = intersection;
                    }
                    else
                    {
                        firstIntersectionPoint = intersection;
                    }

                    intersections++;
                }

                if (intersections < 2)
                {
                    intersection.y = rect.y;
                    // m may be 0 for a horizontal line, so x becomes infinite or NaN and fails the
                    // range test.
                    intersection.x = (intersection.y - b)/m;
                    if (intersection.x <= rect.x + rect.width && intersection.x >= rect.x)
                    {
                        if (intersections > 0)
                        {
                            secondIntersectionPoint = intersection;
                        }
                        else
                        {
                            firstIntersectionPoint = intersection;
                        }

                        intersections++;
                    }
                }

                if (intersections < 2)
                {
                    intersection.y = rect.y + rect.height;
                    intersection.x = (intersection.y - b)/m;
                    if (intersection.x <= rect.x + rect.width && intersection.x >= rect.x)
                    {
                        if (intersections > 0)
                        {
                            secondIntersectionPoint = intersection;
                        }
                        else
                        {
                            firstIntersectionPoint = intersection;
                        }

                        intersections++;
                    }
                }
            }
            else if (firstPoint.x >= rect.x && firstPoint.x <= rect.x + rect.width)
            {
                var floor = firstPoint.y;
                var ceil = secondPoint.y;
                if (floor > ceil)
                {
                    ceil = firstPoint.y;
                    floor = secondPoint.y;
                }

                if (rect.y >= floor && rect.y <= ceil)
                {
                    firstIntersectionPoint = firstPoint;
                    firstIntersectionPoint.y = rect.y;
                    intersections++;
                }

                if ((rect.y + rect.height) >= floor && (rect.y + rect.height) <= ceil)
                {
                    if (intersections > 0)
                    {
                        secondIntersectionPoint = firstPoint;
                        secondIntersectionPoint.y = rect.y + rect.height;
                    }
                    else
                    {
                        firstIntersectionPoint = firstPoint;
                        firstIntersectionPoint.y = rect.y + rect.height;
                    }
                    intersections++;
                }
            }

            return intersections;
        }

        /// <summary>
        /// Check whether the segment defined by the two points intersects the bounding rectangle. If exactly one intersection
        /// is found, firstIntersectionPoint is set to the point (it is not changed otherwise). If exactly two intersections
        /// are found, firstIntersectionPoint is set to the first one and secondIntersectionPoint
        /// is set to the second one.
        /// </summary>
        /// <returns>The number of intersections that were found.</returns>
        public static int CheckSegmentIntersectsWithRect(Vector2 firstPoint, Vector2 secondPoint, Rect rect,
            out Vector2 firstIntersectionPoint, out Vector2 secondIntersectionPoint)
        {
            int numDots = CheckLineIntersectsWithRect(firstPoint, secondPoint, rect, out firstIntersectionPoint,
                out secondIntersectionPoint);
            // Points are kept only when their x lies between the end points. For a vertical
            // segment both share one x, so every hit passes this filter.
            if (numDots > 0)
            {
                Vector2 dummy = new Vector2(float.MinValue, float.MinValue);

                var floor = firstPoint.x;
                var ceil = secondPoint.x;
                if (floor > ceil)
                {
                    ceil = firstPoint.x;
                    floor = secondPoint.x;
                }

                if (numDots > 1)
                {
                    if (secondIntersectionPoint.x < floor || secondIntersectionPoint.x > ceil)
                    {
                        secondIntersectionPoint = dummy;
                        numDots--;
                    }
                }
                // When the first point is dropped, the second moves into its place; that slot may
                // be the float.MinValue marker.
                if (firstIntersectionPoint.x < floor || firstIntersectionPoint.x > ceil)
                {
                    firstIntersectionPoint = secondIntersectionPoint;
                    numDots--;
                }
            }
            return numDots;
        }

        public static void GetParallelSegment(ref Vector3 first, ref Vector3 second, float distance)
        {
            Vector3 normal = second - first;
            Vector3 tangent = Vector3.zero;
            // The tangent is perpendicular to the segment direction and has unit length, so
            // distance gives the offset. Both points move to the same side.
            Vector3.OrthoNormalize(ref normal, ref tangent);
            tangent *= distance;
            first = first + tangent;
            second = second + tangent;
        }

        public static void CalcThickSegment(ref Vector3 pointFrom, out Vector3 pointFrom2, ref Vector3 pointTo, out Vector3 pointTo2, float thickness)
        {
            Vector3 normal = pointTo - pointFrom;
            Vector3 tangent = Vector3.zero;
            Vector3.OrthoNormalize(ref normal, ref tangent);
            // The points given are moved to one side by half the thickness and the out points to
            // the other, so they end thickness apart.
            tangent *= (thickness/2f);
            pointFrom2 = pointFrom + tangent;
            pointFrom = pointFrom - tangent;
            pointTo2 = pointTo + tangent;
            pointTo = pointTo - tangent;
        }
    }
}
