namespace LitJson
{
    /// <summary>
    /// Writer state for one nesting level of arrays or objects.
    /// </summary>
    internal class WriterContext
    {
        public int Count;
        public bool InArray;
        public bool InObject;
        public bool ExpectingValue;
        public int Padding;
    }
}
