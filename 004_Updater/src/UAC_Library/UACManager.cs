using System;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32.TaskScheduler;

namespace UAC_Library
{
    /// <summary>
    /// Elevation, and the scheduled tasks that start the updater when the user logs on.
    /// </summary>
    public static class UACManager
    {
        public enum ScheduledTasksRunLevel
        {
            Limited = TaskRunLevel.LUA,
            Highest = TaskRunLevel.Highest
        }

        public static bool IsRunAsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The elevated task is made when allowed and the Task Scheduler knows run levels (1.2 and later).
        /// </summary>
        public static bool ShouldCreateScheduledTask(bool allowed)
        {
            return allowed && TaskService.Instance.HighestSupportedVersion >= new Version(1, 2);
        }

        /// <summary>
        /// Registers, or replaces, the task "applicationName runLevel" that starts this program at
        /// the user's logon with that run level. allowSimpleRestart lets the Task Scheduler restart
        /// it, up to three times a minute apart, when it fails.
        /// </summary>
        public static void CreateScheduledTask(string applicationName, ScheduledTasksRunLevel runLevel, bool allowSimpleRestart)
        {
            TaskDefinition task = TaskService.Instance.NewTask();
            task.Principal.RunLevel = (TaskRunLevel)runLevel;
            task.Triggers.Add(new LogonTrigger { UserId = WindowsIdentity.GetCurrent().Name });
            task.Actions.Add(new ExecAction(Assembly.GetEntryAssembly().Location));
            if (allowSimpleRestart)
            {
                task.Settings.RestartCount = 3;
                task.Settings.RestartInterval = TimeSpan.FromMinutes(1);
            }
            TaskService.Instance.RootFolder.RegisterTaskDefinition(applicationName + " " + runLevel, task);
        }
    }
}
