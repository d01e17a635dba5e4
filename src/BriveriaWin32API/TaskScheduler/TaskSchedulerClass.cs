/*
 * Registers and drives a scheduled task that runs a program at user logon, through the Task
 * Scheduler COM service reached by late binding. Callers call Initialization first, reset a
 * TaskSchedulerConfigure with InitConfigure, fill it and pass it to CreateTask; RunTask, StopTask
 * and DeleteTask then act on a task of the folder by name, and CloseTask drops the COM references.
 */
using System;
using System.Security.Principal;
using Microsoft.VisualBasic;

namespace BriveriaWin32API.TaskScheduler
{
    public enum TASK_RUNLEVEL_TYPE
    {
        TASK_RUNLEVEL_LUA = 0
    }

    public class TaskSchedulerConfigure
    {
        public string TriggerId;
        public string DelayTime;
        public string TaskName;
        public string Builtin;
        public TASK_RUNLEVEL_TYPE runlevel;
        public string FullPathOfExeFile;
        public string Parameter;
    }

    public class TaskSchedulerClass
    {
        private const int TASK_TRIGGER_LOGON = 9;
        private const int TASK_ACTION_EXEC = 0;
        /// <summary>
        /// TASK_CREATE (2) plus TASK_UPDATE (4): a task of the same name is replaced.
        /// </summary>
        private const int TASK_CREATE_OR_UPDATE = 6;
        private const int TASK_LOGON_GROUP = 4;

        private readonly string folderPath;
        /// <summary>
        /// Null until Initialization succeeds and again after CloseTask; any call that uses them
        /// then throws at run time.
        /// </summary>
        private dynamic service;
        private dynamic folder;

        public TaskSchedulerClass(string folderPath)
        {
            this.folderPath = folderPath;
        }

        public bool Initialization()
        {
            try
            {
                service = Interaction.CreateObject("Schedule.Service");
                service.Connect();
                folder = service.GetFolder(folderPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void InitConfigure(ref TaskSchedulerConfigure configure)
        {
            configure.TriggerId = configure.DelayTime = configure.TaskName = string.Empty;
            configure.Builtin = configure.FullPathOfExeFile = configure.Parameter = string.Empty;
            configure.runlevel = TASK_RUNLEVEL_TYPE.TASK_RUNLEVEL_LUA;
        }

        public string GetUserGroupIDForMultiLanguage()
        {
            // Translates the Users group's well-known SID, so the name fits the system's language,
            // such as BUILTIN\Users in English.
            return new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount)).Value;
        }

        public void CreateTask(ref TaskSchedulerConfigure configure)
        {
            dynamic definition = service.NewTask(0);
            // The task runs for members of the Builtin group at the given run level;
            // TASK_LOGON_GROUP below registers it for that group with no user or password.
            definition.Principal.GroupId = configure.Builtin;
            definition.Principal.RunLevel = (int)configure.runlevel;
            dynamic trigger = definition.Triggers.Create(TASK_TRIGGER_LOGON);
            trigger.Id = configure.TriggerId;
            trigger.Delay = configure.DelayTime;
            dynamic action = definition.Actions.Create(TASK_ACTION_EXEC);
            action.Path = configure.FullPathOfExeFile;
            action.Arguments = configure.Parameter;
            folder.RegisterTaskDefinition(configure.TaskName, definition, TASK_CREATE_OR_UPDATE, null, null, TASK_LOGON_GROUP);
        }

        public void RunTask(string name)
        {
            // GetTask throws if no task of that name is registered in the folder.
            folder.GetTask(name).Run(null);
        }

        public void StopTask(string name)
        {
            folder.GetTask(name).Stop(0);
        }

        public void DeleteTask(string name)
        {
            folder.DeleteTask(name, 0);
        }

        public void CloseTask()
        {
            folder = null;
            service = null;
        }
    }
}
