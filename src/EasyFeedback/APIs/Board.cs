using System;

namespace EasyFeedback.APIs
{
    /// <summary>
    /// One board as the feedback service returns it; BoardCollection holds an array of them.
    /// </summary>
    [Serializable]
    public class Board
    {
        public string id;

        public string name;

        public Prefs prefs;

        public LabelNames labelNames;
    }
}
