using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CaldaRel;
using CaldaRel.Topics;
using CaldaRel.Undo;

namespace CaldaRelExample
{
    /// <summary>
    /// Uses the library as its host program does: loads the renderer, records undo, makes a
    /// project with two topics, undoes one edit, saves the project, opens it again and prints it.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // The host program has its renderer and 3D module (stand-ins here) loaded first.
            Assembly.Load("vm-viewer");
            Assembly.Load("VdcModuleVm");
            SetupDllResolver.SetupDllSearchPath(AppDomain.CurrentDomain.BaseDirectory);
            // The licence check stays in force: the stand-in refuses, so the program runs unlicensed.
            VdcLicense.EnableLicensingSystem();
            Console.WriteLine("Licensed: " + VdcLicense.License.IsValid());

            VdcProject project = VdcProject.Instance;
            project.NewProject();
            clsUndoHistory.Reset(clsUndoHistory.kResetType.kClearAndStart);

            project.TopicAttributes.Add2(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            project.TopicAttributes.Add2(new TopicAttribute(null) { Name = "Due", Type = TopicAttribute.Types.Date });
            for (int i = 1; i <= 2; i++)
            {
                Topic topic = new Topic(true) { Heading = "Topic " + i, Description = "Found on floor " + i };
                topic.GetTopicAttributeByName("Cost").DoubleValue = 100 * i;
                topic.GetTopicAttributeByName("Due").SetValue(null, "2027-0" + i + "-15");
                topic.Comments.Add(new Comment() { Text = "Checked on site", Posted = DateTime.UtcNow });
                topic.Viewpoints.Add(new Viewpoint() { Camera = new KeyFrame() { X = i, Y = 2, Z = 3 } });
                project.Store.Add(topic);
            }

            // An edit, then its undo: the heading goes back to what it was.
            project.Topics[0].Heading = "Wrong heading";
            clsUndoHistory.Undo();
            Console.WriteLine("Undo history: " + clsUndoHistory.InfoText());

            string file = Path.Combine(Path.GetTempPath(), "CaldaRelExample", "example.vmpx");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (!project.SaveProject(file, false, false))
            {
                Console.WriteLine("Saving failed");
                return 1;
            }

            project.NewProject();
            string error;
            if (!project.LoadProject(file, true, out error))
            {
                Console.WriteLine("Opening failed: " + error);
                return 1;
            }

            Console.WriteLine("Opened " + project.ProjectFileName);
            Console.WriteLine("Attributes: " + string.Join(", ", project.TopicAttributes.Select(x => x.Name + " (" + x.Type + ")")));
            foreach (Topic topic in project.Topics)
            {
                Console.WriteLine(topic.Heading + ": " + topic.Description);
                foreach (TopicAttribute attribute in topic.Attributes)
                    Console.WriteLine("  " + attribute.Name + " = " + attribute.GetValueAsString());
                foreach (Comment comment in topic.Comments)
                    Console.WriteLine("  comment: " + comment.Text);
                foreach (Viewpoint viewpoint in topic.Viewpoints)
                    Console.WriteLine("  viewpoint: " + viewpoint.Camera);
            }
            project.NewProject();
            return 0;
        }
    }
}
