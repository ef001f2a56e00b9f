using System.Collections.Generic;
using UnityEngine;

namespace TeldeTix.Mobile
{
    public abstract class FontProvider
    {
        protected int[] fontSizes;

        protected FontProvider(int[] fontSizes)
        {
            // The sizes are copied and sorted, so the binary searches below always work and a
            // caller's array is never changed.
            this.fontSizes = new int[fontSizes.Length];
            System.Array.Copy(fontSizes, this.fontSizes, this.fontSizes.Length);
            System.Array.Sort(this.fontSizes);
        }

        // Slow, but must call GetFont at least once to cache fonts, so slow is OK
        protected abstract Font DoGetFont(int fontSize);

        public Font GetFontByFontSizeIndex(int fontSizeIndex)
        {
            Font result = null;

            if ((fontSizeIndex >= 0) && (fontSizeIndex < fontSizes.Length))
            {
                result = DoGetFont(fontSizes[fontSizeIndex]);
            }

            return result;
        }

        public Font GetFont(int fontSize)
        {
            var index = FindClosestFontSizeIndex(fontSize);

            // A size above the largest cached size falls back to the largest font.
            return DoGetFont(fontSizes[index]);
        }

        public bool HasFontSize(int fontSize)
        {
            int index = GetFontSizeIndex(fontSize);
            return index >= 0;
        }

        /// <summary>
        /// Finds the index of the given font size or a negative number if not found. Requires that the internal list be sorted.
        /// </summary>
        /// <param name="fontSize">Desired font size, which may not be cached and would thus return a negative index.</param>
        protected int GetFontSizeIndex(int fontSize)
        {
            return System.Array.BinarySearch(fontSizes, fontSize);
        }

        /// <summary>
        /// Return the index in the font size list of the smallest font greater than or equal to the given font size. If no such
        /// font size exists in the list, finds the index of the largest font size.
        /// </summary>
        public int FindClosestFontSizeIndex(int fontSize)
        {
            int index = System.Array.BinarySearch(fontSizes, fontSize);
            if (index < 0)
            {
                // Note, bitwise negation of negative number is now positive, because negative numbers use first bit as a positive/negative designator
                index = ~index;

                if (index >= fontSizes.Length)
                {
                    index = fontSizes.Length - 1;
                }
            }

            return index;
        }

        /// <summary>
        /// Retrieve the font size of the given font size index. If the index is out of range, returns extreme font size (smallest
        /// or largest).
        /// </summary>
        public int GetFontSize(int fontSizeIndex)
        {
            // A negative index gives the smallest size and an index past the end gives the
            // largest. An empty list would throw here.
            int result = fontSizes[0];

            if (fontSizeIndex >= 0)
            {
                if (fontSizeIndex < fontSizes.Length)
                {
                    result = fontSizes[fontSizeIndex];
                }
                else
                {
                    result = fontSizes[fontSizes.Length - 1];
                }
            }

            return result;
        }
    }

    public class DinFontProvider : FontProvider
    {
        public DinFontProvider()
            : base(new int[] {8, 9, 10, 11, 12, 13, 14, 15, 16, 18, 20, 22, 24, 26, 28, 30, 32, 34, 36, 38, 40, 42, 46, 50, 54, 60, 64, 68, 72})
        {
        }

        private IDictionary<int, Font> fontCache = new Dictionary<int, Font>();

        // Slow, but must call GetFont at least once to cache fonts, so slow is OK
        protected override Font DoGetFont(int fontSize)
        {
            Font result;
            if (!fontCache.TryGetValue(fontSize, out result))
            {
                // A font that fails to load is still cached as null, so it is not looked up again.
                result = Resources.Load<Font>("Mobile/Fonts/DIN " + fontSize);
                fontCache.Add(fontSize, result);
            }

            return result;
        }
    }
}
