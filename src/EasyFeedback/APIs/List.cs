using System;

namespace EasyFeedback.APIs
{
    /// <summary>
    /// One list of a board; ListCollection holds an array of them.
    /// </summary>
    [Serializable]
    public class List
    {
        public string id;

        public string name;
    }
}
