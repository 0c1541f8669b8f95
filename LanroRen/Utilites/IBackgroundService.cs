using LanroRen.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanroRen.Utilites
{
    /// <summary>
    /// Interface to collect all common methods implemented by platform specific helper classes (Android / iOS / UWP)
    /// </summary>
    public interface IBackgroundService
    {
        /// <summary>
        /// Logic to get a background service handling a backround task outside the main thread 
        /// </summary>
        /// <param name="backgroundTask">background task to handle, mostly some transfer to or from host-server</param>
        /// <param name="kontrolle">the controll where the task operates on</param>
        /// <param name="message">requested UI task-state-info to hand over to the background task</param>
        void Start( Func<object, Task<CheckResult>> backgroundTask, KontrolleModel kontrolle, string message );

        /// <summary>
        /// Logic to stop a task of the background service handling a transfer
        /// </summary>
        void Stop();
    }
}
