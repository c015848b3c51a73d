using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    public class EnumModel
    {
        /// <summary>
        /// The feelings a participant can report in a wrap-up.
        /// </summary>
        public enum Feelings
        {
            Energized = 1,
            Curious = 2,
            Productive = 3,
            Fine = 4,
            Overwhelmed = 5,
            Stuck = 6,
            Disengaged = 7
        }

        /// <summary>
        /// The keywords that an answer should hold to count as the feeling.
        /// </summary>
        public class EmojiLookup
        {
            public List<string> Should { get; set; }
        }
    }

    public static class EnumExtentions
    {
        public static Dictionary<EnumModel.Feelings, EnumModel.EmojiLookup> GetEnumEmojiLookup()
        {
            return Enum.GetValues(typeof(EnumModel.Feelings)).Cast<EnumModel.Feelings>()
                .ToDictionary(c => c, c => new EnumModel.EmojiLookup() { Should = new List<string>() { " " + c } });
        }
    }
}
