using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.ServiceManager.Scheduler;
using Microsoft.VisualBasic;
using SydaRo.Models;

namespace SydaRo.Utils
{
    /// <summary>
    /// The checker's scheduled runs: tasks in the support assistant's Task Scheduler folder that
    /// start this program with the task's switch at a given time.
    /// </summary>
    public static class TaskCreator
    {
        const string TaskFolder = @"\MellaDor\HP Support Assistant";
        const int TaskCreateOrUpdate = 6;
        const string DeviceScanTask = "WarrantyChecker_DeviceScan";

        static ITaskFolder GetFolder(bool create)
        {
            TaskSchedulerClass service = new TaskSchedulerClass();
            service.Connect(null, null, null, null);
            try
            {
                return service.GetFolder(TaskFolder);
            }
            catch (FileNotFoundException)
            {
                if (!create)
                {
                    return null;
                }
                return service.GetFolder(@"\").CreateFolder(TaskFolder.TrimStart('\\'), null);
            }
        }

        /// <summary>
        /// Registers (or replaces) the task taskName that runs this program with arguments. It
        /// starts at startTime, or after delay from now when startTime is DateTime.MinValue;
        /// repeat makes it run again every delay; startWhenAvailable runs a start missed while the
        /// PC was off as soon as it can. Returns false when the task could not be registered.
        /// </summary>
        public static bool RegisterTask(string taskName, string description, string arguments, TimeSpan delay, DateTime startTime, bool repeat, bool startWhenAvailable)
        {
            try
            {
                ITaskFolder folder = GetFolder(true);
                TaskSchedulerClass service = new TaskSchedulerClass();
                service.Connect(null, null, null, null);
                ITaskDefinition definition = service.NewTask(0);
                definition.RegistrationInfo.Description = description;

                ITrigger trigger = definition.Triggers.Create(TaskTriggerType.Time);
                trigger.StartBoundary = (startTime == DateTime.MinValue ? DateTime.Now.Add(delay) : startTime).ToString("yyyy-MM-dd'T'HH:mm:ss");
                if (repeat)
                {
                    trigger.Repetition.Interval = XmlConvert.ToString(delay);
                }
                definition.Settings.StartWhenAvailable = startWhenAvailable;

                string exe = typeof(TaskCreator).Assembly.Location;
                IExecAction action = (IExecAction)definition.Actions.Create(TaskActionType.Execute);
                action.Path = exe;
                action.Arguments = arguments;
                action.WorkingDirectory = Path.GetDirectoryName(exe);

                folder.RegisterTaskDefinition(taskName, definition, TaskCreateOrUpdate, null, null, TaskLogonType.InteractiveToken, null);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Registered task " + taskName + " (" + description + ") to start " + trigger.StartBoundary + " with '" + arguments + "'");
                }
                return true;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception registering task " + taskName + ": " + e.Message);
                }
                return false;
            }
        }

        /// <summary>Deletes the task; false when there was none (or it could not be deleted).</summary>
        public static bool RemoveTask(string taskName)
        {
            try
            {
                ITaskFolder folder = GetFolder(false);
                if (folder == null || !folder.GetTasks(0).Cast<IRegisteredTask>().Any(t => t.Name == taskName))
                {
                    return false;
                }
                folder.DeleteTask(taskName, 0);
                return true;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception removing task " + taskName + ": " + e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// The tasks whose names start with prefix (all of them for a null product, else only the
        /// product's own task), as DictionaryEntry(name, next run time) keyed by name (1-based).
        /// </summary>
        public static Collection GetWarrantyTasks(GenericProductBase product, string prefix)
        {
            Collection tasks = new Collection();
            try
            {
                ITaskFolder folder = GetFolder(false);
                if (folder != null)
                {
                    foreach (IRegisteredTask task in folder.GetTasks(0))
                    {
                        if (task.Name.StartsWith(prefix) && (product == null || task.Name == Common.WarrantyTaskName(product)))
                        {
                            tasks.Add(new DictionaryEntry(task.Name, task.NextRunTime), task.Name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception reading warranty tasks: " + e.Message);
                }
            }
            return tasks;
        }

        /// <summary>
        /// The weekly device scan must start this program with /DeviceScanR6 every 7 days; a scan
        /// task that is missing or does not (no repetition, other switch) is registered again.
        /// </summary>
        public static void FixDeviceScanBug()
        {
            try
            {
                ITaskFolder folder = GetFolder(false);
                IRegisteredTask task = folder == null ? null : folder.GetTasks(0).Cast<IRegisteredTask>().FirstOrDefault(t => t.Name == DeviceScanTask);
                if (task != null)
                {
                    ITaskDefinition definition = task.Definition;
                    IExecAction action = definition.Actions.Cast<IAction>().FirstOrDefault() as IExecAction;
                    ITrigger trigger = definition.Triggers.Cast<ITrigger>().FirstOrDefault();
                    if (action != null && action.Arguments == "/DeviceScanR6" && trigger != null
                        && trigger.Repetition.Interval == XmlConvert.ToString(new TimeSpan(7, 0, 0, 0)))
                    {
                        return;
                    }
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("FixDeviceScanBug: registering the weekly device scan again");
                }
                RegisterTask(DeviceScanTask, Common.AppProductName + ": Weekly device scan", "/DeviceScanR6", new TimeSpan(7, 0, 0, 0), DateTime.MinValue, true, false);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in FixDeviceScanBug: " + e.Message);
                }
            }
        }
    }
}
