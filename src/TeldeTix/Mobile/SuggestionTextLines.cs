using System;
using System.Xml.Serialization;
using UnityEngine;

namespace TeldeTix.Mobile
{
    [XmlRoot("ObjectRects")]
    public struct SuggestionTextLines
    {
        private SuggestionTextLine[] contents;
        private int count;
        [XmlIgnore]
        public SuggestionTextLine this[int index]
        {
            get
            {
                // Index is a position among non-empty lines only, and count is the number of
                // those. An out-of-range index yields an empty line.
                if(null == contents || index >= count)
                    return new SuggestionTextLine();
                // Starting at -1 makes the first non-empty entry position 0.
                int nonEmptyCount = -1;
                for(int i = 0; i < contents.Length; ++i)
                {
                    if(!contents[i].IsEmpty) {
                        ++nonEmptyCount; // figure out how many we passsed so far ..
                        if(nonEmptyCount == index)
                            return contents[i];
                    }
                }
                return new SuggestionTextLine();
            }
            set
            {
                // Assigning an empty line clears the index-th non-empty entry in place. The array
                // is not shrunk, and the gap is skipped by later lookups.
                if(value.IsEmpty) {
                    // clear the item ..
                    if(null == contents || index >= count)
                        return;
                    int nonEmptyCount = -1;
                    for(int i = 0; i < contents.Length; ++i)
                    {
                        if(!contents[i].IsEmpty) {
                            ++nonEmptyCount; // figure out how many we passsed so far ..
                            if(nonEmptyCount == index) {
                                contents[i] = value; // clear out element
                                count--; // reduce overall count
                                break;
                            }
                        }
                    }
                    return;
                }
                if(null == contents){
                    // create contents ..
                    contents = new SuggestionTextLine[1];
                    contents[0] = value;
                    count = 1;
                    return;
                }
                // Leaving firstEmpty at Length means the array is grown by one and the value is
                // appended.
                int firstEmpty = contents.Length;
                if(count == 0) {
                    firstEmpty = 0; // start at the beginning
                }else if(index >= count) {
                    // find the spot right after the last non-empty item ..
                    int nonEmptyCount = -1;
                    for (int i = 0; i < contents.Length; ++i){
                        if(!contents[i].IsEmpty) {
                            ++nonEmptyCount; // figure out how many we passsed so far ..
                            // This is the slot right after the last non-empty entry. For example,
                            // [A, empty, B] with count 2 gives 3, so the array is resized.
                            if(nonEmptyCount == count-1){
                                firstEmpty = i+1;
                                break;
                            }
                        }
                    }
                }else{
                    // move from the beginning to the index, insert a new object
                    int nonEmptyCount = -1;
                    for (int i = 0; i < contents.Length; ++i){
                        if(!contents[i].IsEmpty) {
                            ++nonEmptyCount; // figure out how many we passsed so far ..
                            // For an index below count, the value replaces the index-th non-empty
                            // entry and count stays the same.
                            if(nonEmptyCount == index){
                                firstEmpty = i;
                                break;
                            }
                        }
                    }
                }
                
                if(firstEmpty == contents.Length || index >= count)
                    count++; // we either need to expand the array, or insert at the end, either way we need to add it
                
                if(firstEmpty == contents.Length)
                    System.Array.Resize<SuggestionTextLine>(ref contents, contents.Length+1); // extend

                contents[firstEmpty] = value; // place in the empty spot                
            }
        }

        [XmlIgnore]
        public int Count { get { return count; } }

        /// <summary>
        /// Only count is reset. The contents stay in place, but every index now reads as out of
        /// range.
        /// </summary>
        public void Clear() {
            count = 0;
        }
    }

    [System.Serializable]
    public struct SuggestionTextLine {
        public Rect Rect;
        public GUIContent Content;

        [XmlIgnore]
        public bool IsEmpty { get { return null == Content || string.IsNullOrEmpty(Content.text); } }

        [XmlIgnore]
        public bool IsVisible { get { return !IsEmpty && Rect.width > 0 && Rect.height > 0; } }
    }
}
