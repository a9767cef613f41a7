/*
 * Keeps the IJSRuntime passed to its constructor; no member of the class uses it.
 */
using Microsoft.JSInterop;

namespace JalneTro.Module.AdminModules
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
