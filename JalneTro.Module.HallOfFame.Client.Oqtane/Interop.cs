/*
 * Keeps the JavaScript runtime passed in at construction, for calling browser scripts.
 */
using Microsoft.JSInterop;

namespace JalneTro.Module.HallOfFame
{
    public class Interop
    {
        private readonly IJSRuntime _jsRuntime;

        public Interop(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }
    }
}
