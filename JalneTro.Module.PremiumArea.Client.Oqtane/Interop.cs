/*
 * Holds the injected JavaScript runtime by copying the primary-constructor parameter into a
 * readonly field.
 */
namespace JalneTro.Module.PremiumArea
{
    public class Interop(Microsoft.JSInterop.IJSRuntime jsRuntime)
	{
		private readonly Microsoft.JSInterop.IJSRuntime _jsRuntime = jsRuntime;
	}
}
