/*
 * Groups a SemaphoreSlim with public width and height integer fields.
 */
using System.Threading;

namespace SharedRazorComponents.Data
{
    public class ImageSizeCallbackData 
    {
        public SemaphoreSlim evt;
        public int width;
        public int height;
    }
}
