/*
 * Carries a single availability flag, fixed when the instance is constructed.
 */
namespace GarteNia
{
    public class AvailableChangedArgs
    {
        public AvailableChangedArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; }
    }
}
