using System;

namespace EasyFeedback.APIs
{
    /// <summary>
    /// One label of a board; color is one of the colour names that LabelNames lists.
    /// </summary>
    [Serializable]
    public class Label
    {
        public string id;

        public string name;

        public string color;
    }
}
