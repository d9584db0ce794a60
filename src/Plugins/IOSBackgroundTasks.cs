using System;
using System.Collections.Generic;
using UnityEngine;

namespace Plugins
{
    /// <summary>
    /// Bridge to iOS background tasks, which ask for extra run time after the app leaves the
    /// foreground. Elsewhere the app is not suspended, so a task never expires and only its id
    /// is kept until it ends.
    /// </summary>
    public class IOSBackgroundTasks
    {
        private readonly Dictionary<uint, Action<uint>> tasks = new Dictionary<uint, Action<uint>>();

        private uint lastTaskId;

        /// <summary>
        /// onExpiring would be called with the task id if the time ran out before EndBackgroundTask.
        /// </summary>
        public uint BeginBackgroundTask(Action<uint> onExpiring)
        {
            uint taskId = ++lastTaskId;
            tasks[taskId] = onExpiring;
            return taskId;
        }

        public void EndBackgroundTask(uint taskId)
        {
            if (!tasks.Remove(taskId))
            {
                Debug.LogWarning("IOSBackgroundTasks.EndBackgroundTask, unknown task " + taskId);
            }
        }
    }
}
