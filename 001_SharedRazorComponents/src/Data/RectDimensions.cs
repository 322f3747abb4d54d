namespace SharedRazorComponents.Data
{
    /// <summary>
    /// Width and height of an image in pixels, as the browser measures them.
    /// </summary>
    public class RectDimensions
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
