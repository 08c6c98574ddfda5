namespace IxteRex.Bridge
{
    /// <summary>
    /// Each instance becomes one text part of a multipart form body, named by ParamName.
    /// </summary>
    public class MultiPartStringParam
    {
        public MultiPartStringParam(string paramName, string value)
        {
            this.ParamName = paramName;
            this.Value = value;
        }
        public string ParamName { get; set; }
        public string Value { get; set; }
    }

    public class MultiPartFileParam
    {
        public string ParamName { get; set; }
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }
}
