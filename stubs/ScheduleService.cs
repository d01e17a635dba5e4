// Stand-in for Task Scheduler's COM server "Schedule.Service": a task is a registry key holding its
// definition and a State value (3 ready, 4 running). No process is started.
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Stubs
{
    [ProgId("Schedule.Service")]
    public class ScheduleService
    {
        /// <summary>
        /// Does nothing, where the real Connect connects to the Task Scheduler service.
        /// </summary>
        public void Connect()
        {
        }

        public TaskFolder GetFolder(string path)
        {
            return new TaskFolder(path);
        }

        public TaskDefinition NewTask(int flags)
        {
            return new TaskDefinition();
        }
    }

    // Holds one principal, one trigger and one action: each of them is the definition itself.
    public class TaskDefinition
    {
        public string GroupId, Id, Delay, Path, Arguments;
        public int RunLevel;

        public TaskDefinition Principal { get { return this; } }
        public TaskDefinition Triggers { get { return this; } }
        public TaskDefinition Actions { get { return this; } }

        /// <summary>
        /// Ignores type and adds nothing; Task Scheduler adds a new trigger or action of that type.
        /// </summary>
        public TaskDefinition Create(int type)
        {
            return this;
        }
    }

    public class TaskFolder
    {
        private readonly string keyPath;

        public TaskFolder(string path)
        {
            keyPath = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Schedule\\TaskCache\\Tree" + path;
        }

        public RegisteredTask RegisterTaskDefinition(string name, TaskDefinition definition, int flags, object userId, object password, int logonType)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath + name))
            {
                foreach (var field in typeof(TaskDefinition).GetFields())
                    key.SetValue(field.Name, field.GetValue(definition));
                key.SetValue("LogonType", logonType);
                key.SetValue("State", 3);
            }
            return GetTask(name);
        }

        public RegisteredTask GetTask(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath + name))
                if (key == null)
                    throw new FileNotFoundException("No such task", name);
            return new RegisteredTask { KeyPath = keyPath + name };
        }

        public void DeleteTask(string name, int flags)
        {
            Registry.LocalMachine.DeleteSubKeyTree(GetTask(name).KeyPath);
        }
    }

    public class RegisteredTask
    {
        public string KeyPath;

        public object Run(object parameters)
        {
            SetState(4);
            return null;
        }

        public void Stop(int flags)
        {
            SetState(3);
        }

        private void SetState(int state)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath, true))
                key.SetValue("State", state);
        }
    }
}
