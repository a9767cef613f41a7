/*
 * Keeps the IJSRuntime passed to its constructor; it has no other members.
 */
using Microsoft.JSInterop;

namespace JalneTro.Module.EventRegistration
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
