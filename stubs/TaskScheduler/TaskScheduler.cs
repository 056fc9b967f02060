// Stand-in for the Windows Task Scheduler 2.0 COM objects (TaskSchedulerClass and its interfaces).
// Folders are directories under the folder named by STANDIN_TASKS_DIR; each registered task is a
// file "<name>.xml" there holding its definition. Tasks are kept, not run; a task's next run time
// is the start of its time trigger, moved on by the trigger's repetition interval once passed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace IXVEVO.SupportFramework.ServiceManager.Scheduler
{
    public enum TaskActionType { Execute = 0 }

    public enum TaskLogonType { InteractiveToken = 3, Group = 4, ServiceAccount = 5 }

    public enum TaskTriggerType { Time = 1 }

    public interface IRepetitionPattern
    {
        /// <summary>ISO 8601 duration, e.g. "P7D"; empty when the trigger does not repeat.</summary>
        string Interval { get; set; }
    }

    public interface ITrigger
    {
        /// <summary>Local time, "yyyy-MM-ddTHH:mm:ss".</summary>
        string StartBoundary { get; set; }
        IRepetitionPattern Repetition { get; }
    }

    public interface ITriggerCollection : IEnumerable
    {
        ITrigger Create(TaskTriggerType type);
    }

    public interface ITaskSettings
    {
        bool StartWhenAvailable { get; set; }
    }

    public interface IAction
    {
        string Id { get; set; }
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
    }

    public interface IActionCollection : IEnumerable
    {
        IAction this[int index] { get; }
        IAction Create(TaskActionType type);
        void Clear();
    }

    public interface IRegistrationInfo
    {
        string Description { get; set; }
    }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
        IActionCollection Actions { get; }
        ITriggerCollection Triggers { get; }
        ITaskSettings Settings { get; }
    }

    public interface IRegisteredTask
    {
        string Name { get; }
        ITaskDefinition Definition { get; }
        DateTime NextRunTime { get; }
        void Stop(int flags);
    }

    public interface IRegisteredTaskCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface ITaskFolder
    {
        ITaskFolder CreateFolder(string subFolderName, object sddl);
        IRegisteredTaskCollection GetTasks(int flags);
        void DeleteTask(string name, int flags);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password,
            TaskLogonType logonType, object sddl);
    }

    public class TaskSchedulerClass
    {
        public bool Connected { get; private set; }

        /// <summary>
        /// The arguments are ignored and connecting never fails. The service connects to the named
        /// computer with the given account and throws when it cannot.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password)
        {
            Connected = true;
        }

        /// <summary>A folder that does not exist throws, as the service does.</summary>
        public ITaskFolder GetFolder(string path)
        {
            var folder = new TaskFolder(path);
            if (!Directory.Exists(folder.Directory))
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            return folder;
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }
    }

    class TaskFolder : ITaskFolder
    {
        const int TASK_CREATE = 2;
        const int TASK_UPDATE = 4;

        public TaskFolder(string path)
        {
            Path = "\\" + path.Trim('\\');
            Directory = Path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)
                .Aggregate(Environment.GetEnvironmentVariable("STANDIN_TASKS_DIR"), System.IO.Path.Combine);
            System.IO.Directory.CreateDirectory(Environment.GetEnvironmentVariable("STANDIN_TASKS_DIR"));
        }

        public string Path { get; private set; }
        public string Directory { get; private set; }

        public ITaskFolder CreateFolder(string subFolderName, object sddl)
        {
            var folder = new TaskFolder(Path + "\\" + subFolderName);
            if (System.IO.Directory.Exists(folder.Directory))
                throw new IOException("Cannot create a file when that file already exists.");
            System.IO.Directory.CreateDirectory(folder.Directory);
            return folder;
        }

        public IRegisteredTaskCollection GetTasks(int flags)
        {
            return new RegisteredTaskCollection(System.IO.Directory.GetFiles(Directory, "*.xml").OrderBy(f => f)
                .Select(f => (IRegisteredTask)new RegisteredTask(this, System.IO.Path.GetFileNameWithoutExtension(f))).ToList());
        }

        public void DeleteTask(string name, int flags)
        {
            string file = TaskFile(name);
            if (!File.Exists(file))
                throw new FileNotFoundException("The system cannot find the file specified.", name);
            File.Delete(file);
        }

        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password,
            TaskLogonType logonType, object sddl)
        {
            // A null path gives a file named ".xml" here. The service registers such a task in the
            // root folder under a GUID name it creates.
            string file = TaskFile(path);
            bool exists = File.Exists(file);
            if (exists && (flags & TASK_UPDATE) == 0)
                throw new IOException("Cannot create a file when that file already exists.");
            if (!exists && (flags & TASK_CREATE) == 0)
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            // The password and sddl are dropped, and the account is stored without any check.
            var task = new XElement("task",
                new XAttribute("description", definition.RegistrationInfo.Description ?? ""),
                new XAttribute("user", userId ?? ""),
                new XAttribute("logonType", logonType),
                new XAttribute("startWhenAvailable", definition.Settings.StartWhenAvailable),
                definition.Triggers.Cast<ITrigger>().Select(t => new XElement("trigger",
                    new XAttribute("start", t.StartBoundary ?? ""), new XAttribute("interval", t.Repetition.Interval ?? ""))),
                definition.Actions.Cast<IExecAction>().Select(a => new XElement("exec",
                    new XAttribute("id", a.Id ?? ""), new XAttribute("path", a.Path ?? ""),
                    new XAttribute("arguments", a.Arguments ?? ""), new XAttribute("workingDirectory", a.WorkingDirectory ?? ""))));
            task.Save(file);
            return new RegisteredTask(this, path);
        }

        internal string TaskFile(string name)
        {
            return System.IO.Path.Combine(Directory, name + ".xml");
        }
    }

    class RegisteredTask : IRegisteredTask
    {
        readonly TaskFolder folder;

        public RegisteredTask(TaskFolder folder, string name)
        {
            this.folder = folder;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>A fresh copy of the stored definition, as the service hands out.</summary>
        public ITaskDefinition Definition
        {
            get
            {
                XElement task = XElement.Load(folder.TaskFile(Name));
                var definition = new TaskDefinition();
                definition.RegistrationInfo.Description = (string)task.Attribute("description");
                foreach (XElement e in task.Elements("exec"))
                {
                    var action = (IExecAction)definition.Actions.Create(TaskActionType.Execute);
                    action.Id = (string)e.Attribute("id");
                    action.Path = (string)e.Attribute("path");
                    action.Arguments = (string)e.Attribute("arguments");
                    action.WorkingDirectory = (string)e.Attribute("workingDirectory");
                }
                definition.Settings.StartWhenAvailable = (bool?)task.Attribute("startWhenAvailable") ?? false;
                foreach (XElement e in task.Elements("trigger"))
                {
                    ITrigger trigger = definition.Triggers.Create(TaskTriggerType.Time);
                    trigger.StartBoundary = (string)e.Attribute("start");
                    trigger.Repetition.Interval = (string)e.Attribute("interval");
                }
                return definition;
            }
        }

        /// <summary>The earliest next start of the task's triggers; DateTime.MinValue (as the service's 0) when none.</summary>
        public DateTime NextRunTime
        {
            get
            {
                // With no usable trigger this stays DateTime.MinValue. Through COM, the service's
                // 0 arrives as DateTime.FromOADate(0), which is not MinValue.
                DateTime next = DateTime.MinValue;
                foreach (ITrigger trigger in Definition.Triggers)
                {
                    DateTime start;
                    if (!DateTime.TryParse(trigger.StartBoundary, out start))
                        continue;
                    if (!string.IsNullOrEmpty(trigger.Repetition.Interval))
                    {
                        TimeSpan interval = XmlConvert.ToTimeSpan(trigger.Repetition.Interval);
                        while (start < DateTime.Now && interval > TimeSpan.Zero)
                            start = start.Add(interval);
                    }
                    if (next == DateTime.MinValue || start < next)
                        next = start;
                }
                return next;
            }
        }

        /// <summary>The stand-in runs no task, so there is no running instance to end.</summary>
        public void Stop(int flags)
        {
        }
    }

    class RegisteredTaskCollection : IRegisteredTaskCollection
    {
        readonly List<IRegisteredTask> tasks;

        public RegisteredTaskCollection(List<IRegisteredTask> tasks)
        {
            this.tasks = tasks;
        }

        public int Count { get { return tasks.Count; } }

        public IEnumerator GetEnumerator()
        {
            return tasks.GetEnumerator();
        }
    }

    class TaskDefinition : ITaskDefinition, IRegistrationInfo, ITaskSettings
    {
        readonly ActionCollection actions = new ActionCollection();
        readonly TriggerCollection triggers = new TriggerCollection();

        public IRegistrationInfo RegistrationInfo { get { return this; } }
        public IActionCollection Actions { get { return actions; } }
        public ITriggerCollection Triggers { get { return triggers; } }
        public ITaskSettings Settings { get { return this; } }
        public string Description { get; set; }
        public bool StartWhenAvailable { get; set; }
    }

    class TriggerCollection : ITriggerCollection
    {
        readonly List<ITrigger> triggers = new List<ITrigger>();

        public ITrigger Create(TaskTriggerType type)
        {
            var trigger = new TimeTrigger();
            triggers.Add(trigger);
            return trigger;
        }

        public IEnumerator GetEnumerator()
        {
            return triggers.GetEnumerator();
        }
    }

    class TimeTrigger : ITrigger, IRepetitionPattern
    {
        public string StartBoundary { get; set; }
        public IRepetitionPattern Repetition { get { return this; } }
        public string Interval { get; set; }
    }

    class ActionCollection : IActionCollection
    {
        readonly List<IAction> actions = new List<IAction>();

        /// <summary>1-based, as the service's collections are.</summary>
        public IAction this[int index] { get { return actions[index - 1]; } }

        public IAction Create(TaskActionType type)
        {
            var action = new ExecAction();
            actions.Add(action);
            return action;
        }

        public void Clear()
        {
            actions.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return actions.GetEnumerator();
        }
    }

    class ExecAction : IExecAction
    {
        public string Id { get; set; }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
