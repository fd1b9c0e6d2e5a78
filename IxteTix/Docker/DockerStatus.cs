/*
 * Two states, Up and Down, with nothing in between.
 */
namespace IxteTix.Docker
{
    public enum DockerStatus
    {
        Up,
        Down,
    }
}
