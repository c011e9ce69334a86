/*
 * Receives the new IControllers each time ContextChanged is called, and returns a Task for the
 * asynchronous handling.
 */
using System.Threading.Tasks;
using Game.Context;

namespace Game
{
    public interface IModController
    {
        Task ContextChanged(IControllers controllers);
    }
}
