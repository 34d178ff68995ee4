// Stand-in of the Windows Task Scheduler (the TaskScheduler package), for where the OS isn't Windows.
// Holds only what Cleanup calls. A task is a file in the folder named by TASKSCHEDULER_DIR
// (else a Tasks folder in the temp folder); the task's name is the file's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService
    {
        public TaskFolder RootFolder { get; } = new TaskFolder(Environment.GetEnvironmentVariable("TASKSCHEDULER_DIR") ?? Path.Combine(Path.GetTempPath(), "Tasks"));
    }

    public class TaskFolder
    {
        private readonly string path;

        public TaskFolder(string path)
        {
            this.path = path;
        }

        public IEnumerable<Task> GetTasks()
        {
            if (!Directory.Exists(path))
            {
                return Enumerable.Empty<Task>();
            }
            return Directory.GetFiles(path).Select(f => new Task(Path.GetFileName(f)));
        }

        public void DeleteTask(string name)
        {
            // A missing task is ignored here, unlike the library, which throws by default.
            File.Delete(Path.Combine(path, name));
        }
    }

    public class Task
    {
        public Task(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
