namespace QuaviVex.HybridWebViewLib
{
    /// <summary>
    /// One cookie of the page, as a name and value pair.
    /// </summary>
    public class CookieWebview
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public CookieWebview(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
