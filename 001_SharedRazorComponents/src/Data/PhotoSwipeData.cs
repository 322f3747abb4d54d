/*
 * Slide and option objects for an image gallery, with lower-case property names so that
 * System.Text.Json, which writes names as declared by default, emits exactly those keys.
 */
using System.Text.Json;

namespace SharedRazorComponents.Data
{
    public class PhotoSwipeItem
    {
        public string html { get; set; }
        public string src { get; set; }
        public string msrc { get; set; }

        public bool autoSize { get; set; }
        public int w{ get; set; }
        public int h { get; set; }

        public string title { get; set; }
    }

    public class BarsSize
    {
        public int top { get; set; }
        public int bottom{ get; set; }
    }

    public class PhotoSwipeOptions
    {
        public int index { get; set; }
        public bool loop { get; set; }
        public bool mouseUsed { get; set; }
        /// <summary>
        /// Defaults are background opacity 0.85 with Esc and arrow keys on; loop, mouseUsed and
        /// closeOnScroll start false.
        /// </summary>
        public double bgOpacity { get; set; } = 0.85;
        public bool escKey { get; set; } = true;
        public bool arrowKeys { get; set; } = true;

        public BarsSize barsSize{ get; set; } = new BarsSize() { top = 0, bottom = 0 };
        public bool closeOnScroll { get; set; }
    }
}
