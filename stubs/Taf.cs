// Stand-in for the teach pendant's application framework (the host), which can't be had here:
// the plug-in attributes and interfaces, the exception helpers, the message reflector and the
// site. A plain stand-in with only the members the view calls.
using DRAVEVIO.Robotics.Dcl;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Taf.Base
{
    public enum TacStartPanelItemTag { Calibration }

    public enum TacContainerType { TASKBAR }

    /// <summary>Names the text key, DLL and type of a view on the start panel.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TacStartPanelInfoAttribute : Attribute
    {
        public TacStartPanelInfoAttribute(string textKey, string dll, string typeName)
        {
            Dll = dll;
            TypeName = typeName;
        }

        public string Dll { get; private set; }
        public string TypeName { get; private set; }
        public string ImagePath { get; set; }
        public TacStartPanelItemTag ItemTag { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacAttribute : Attribute
    {
        public TacAttribute(TacContainerType container, string textKey, string image)
        {
        }
    }

    public interface ITacSetup
    {
        bool Install(object tafSite, object initData);
        void Uninstall();
    }

    public interface ITacActivation
    {
        void Activate();
        void Deactivate();
    }
}

namespace DRAVEVIO.Robotics.Taf.Base.CleanWrappers
{
    public static class ExceptionHelp
    {
        public static void GenerateException(object source, string method, Exception ex)
        {
            throw new GeneralException(source.GetType().Name + "." + method + ": " + ex.Message, ex);
        }

        public static void ReThrowException(object source, string method, Exception ex)
        {
            throw ex;
        }

        public static void HandleException(object source, string method, Exception ex)
        {
            Console.WriteLine("{0}.{1}: {2}", source.GetType().Name, method, ex.Message);
        }
    }
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Base
{
    public interface ITafSite
    {
    }
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
    public delegate void TafReflectorEventHandler(object sender, TafReflectionMessage msg);

    public class TafReflectionMessage
    {
        public TafReflectionMessage(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }

    /// <summary>Hands each published message to the subscribers of its category.</summary>
    public static class TafReflector
    {
        private static readonly List<Tuple<object, TafReflectorEventHandler, string[]>> _subscribers =
            new List<Tuple<object, TafReflectorEventHandler, string[]>>();

        public static void SubscribeCategory(object subscriber, TafReflectorEventHandler handler, string[] categories)
        {
            lock(_subscribers)
            {
                _subscribers.Add(Tuple.Create(subscriber, handler, categories));
            }
        }

        public static void Publish(object sender, TafReflectionMessage msg)
        {
            Tuple<object, TafReflectorEventHandler, string[]>[] subscribers;
            lock(_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach(var s in subscribers)
            {
                Control control = s.Item1 as Control;
                if(Array.IndexOf(s.Item3, msg.Category) < 0 || (control != null && control.IsDisposed))
                {
                    continue;
                }
                // A view gets the message on its own UI thread, as the framework delivers it.
                if(control != null && control.InvokeRequired)
                {
                    control.BeginInvoke(s.Item2, sender, msg);
                }
                else
                {
                    s.Item2(sender, msg);
                }
            }
        }
    }
}
