/*
 * Keeps the JavaScript runtime passed to the constructor in a read-only field, so members of this
 * class can call browser script through it.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using JalneTro.Module.BlackBoard.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System.Net.Http;
namespace JalneTro.Module.BlackBoard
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
