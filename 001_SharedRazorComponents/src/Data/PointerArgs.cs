/*
 * Carries pointer event details. Its lower-case names match the fields of the browser's
 * PointerEvent (pointerId, isPrimary, clientX and so on), and it adds longTouch and the horizontal
 * and vertical distance moved.
 */
namespace SharedRazorComponents.Data
{
    public class PointerArgs
    {
        public string eventName { get; set; }
        public long pointerId { get; set; }
        public bool isPrimary { get; set; }
        public double clientX { get; set; }
        public double clientY { get; set; }
        public bool ctrlKey { get; set; }
        public bool shiftKey { get; set; }
        public bool metaKey { get; set; }
        public int button { get; set; }
        public int buttons { get; set; }
        public bool longTouch { get; set; }
        public double MovedHorizontal { get; set; }
        public double MovedVertical { get; set; }
    }
}
