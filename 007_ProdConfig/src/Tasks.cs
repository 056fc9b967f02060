using System.Linq;
using IXVEVO.SupportFramework.ServiceManager.Scheduler;

namespace ProductConfig
{
    /// <summary>The Support Assistant's tasks in the Task Scheduler folder "\MellaDor\HP Support Assistant".</summary>
    class Tasks
    {
        const string HPSAFolder = @"\MellaDor\HP Support Assistant";
        const int TaskCreateOrUpdate = 6;

        readonly TaskSchedulerClass taskService = new TaskSchedulerClass();

        public Tasks()
        {
            taskService.Connect(null, null, null, null);
        }

        public bool DoesHPSATaskExist(string taskName)
        {
            ITaskFolder folder;
            try
            {
                folder = taskService.GetFolder(HPSAFolder);
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
            return folder.GetTasks(0).Cast<IRegisteredTask>().Any(t => t.Name == taskName);
        }

        /// <summary>
        /// Registers a task without triggers, to be run on demand, that starts exe with arguments;
        /// runAsSystem runs it as SYSTEM, else as the signed-in user.
        /// </summary>
        public void CreateInstantTask(bool runAsSystem, string exe, string taskName, string description, string arguments)
        {
            ITaskFolder folder;
            try
            {
                folder = taskService.GetFolder(HPSAFolder);
            }
            catch (System.IO.FileNotFoundException)
            {
                folder = taskService.GetFolder(@"\").CreateFolder(HPSAFolder.TrimStart('\\'), null);
            }
            ITaskDefinition definition = taskService.NewTask(0);
            definition.RegistrationInfo.Description = description;
            IExecAction action = (IExecAction)definition.Actions.Create(TaskActionType.Execute);
            action.Path = exe;
            action.Arguments = arguments;
            folder.RegisterTaskDefinition(taskName, definition, TaskCreateOrUpdate, runAsSystem ? "SYSTEM" : null, null,
                runAsSystem ? TaskLogonType.ServiceAccount : TaskLogonType.InteractiveToken, null);
        }
    }
}
