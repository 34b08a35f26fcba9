/*
 * Platform contract for switching the app into and out of fullscreen.
 */
namespace DorreLin
{
    public interface IFullscreen
    {
        void ActivateFullscreen();
        void DeactivateFullscreen();
    }
}
