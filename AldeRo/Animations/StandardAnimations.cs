using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
namespace AldeRo.Animations;


public static class StandardAnimations
{
    public static async Task FailAnimation( VisualElement element, double rotation = 0.3, double duration = 500)
    {
        // Floor the duration at 20 ms; the same value drives both the vibration length and the
        // shake timing.
        duration = Math.Max(20, duration);
        if (Microsoft.Maui.Devices.Vibration.Default.IsSupported) Microsoft.Maui.Devices.Vibration.Default.Vibrate(duration);
        // Reserves 50 ms for the final reset and splits the rest over 20 rotations, for example
        // 500 gives 450 / 20 = 22 ms per rotation.
        var step = (uint)Math.Max(0, duration - 50) / 20;
        foreach (var d in Enumerable.Range(0, 10))
        {
            await element.RotateTo(rotation, step);
            await element.RotateTo(-rotation, step);
        }
        // Returns the element to upright within the reserved 50 ms.
        await element.RotateTo(0, 50);
    }

}
