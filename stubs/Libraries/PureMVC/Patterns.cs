// Stand-in for PureMVC's patterns (classic single-core C# port): Facade, Notifier, Mediator, Proxy, SimpleCommand, Notification.
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    public class Notification : INotification
    {
        public Notification(string name, object body = null, string type = null)
        {
            Name = name;
            Body = body;
            Type = type;
        }

        public string Name { get; }
        public object Body { get; set; }
        public string Type { get; set; }
    }

    public class Facade : IFacade
    {
        public static Facade Instance { get; } = new Facade();

        // Registration order is kept: a notification reaches the interested mediators in that order.
        readonly List<IMediator> mediators = new List<IMediator>();
        readonly Dictionary<IMediator, IList<string>> interests = new Dictionary<IMediator, IList<string>>();
        readonly Dictionary<string, IProxy> proxies = new Dictionary<string, IProxy>();
        readonly Dictionary<string, Type> commands = new Dictionary<string, Type>();

        // A mediator of the same name replaces the old one, so a restarted scene can register afresh.
        public void RegisterMediator(IMediator mediator)
        {
            // PureMVC's own View does not replace a mediator here: a second mediator under a name
            // that is already registered is ignored until the first is removed.
            RemoveMediator(mediator.MediatorName);
            mediators.Add(mediator);
            interests[mediator] = mediator.ListNotificationInterests() ?? new List<string>();
            mediator.OnRegister();
        }

        public IMediator RetrieveMediator(string mediatorName)
        {
            return mediators.Find(m => m.MediatorName == mediatorName);
        }

        public IMediator RemoveMediator(string mediatorName)
        {
            IMediator mediator = RetrieveMediator(mediatorName);
            if (mediator != null)
            {
                mediators.Remove(mediator);
                interests.Remove(mediator);
                mediator.OnRemove();
            }
            return mediator;
        }

        public bool HasMediator(string mediatorName)
        {
            return RetrieveMediator(mediatorName) != null;
        }

        public void RegisterProxy(IProxy proxy)
        {
            // PureMVC's Model also calls the proxy's OnRegister when it is registered; this stub
            // only stores the proxy, and its Proxy has no OnRegister or OnRemove to call.
            proxies[proxy.ProxyName] = proxy;
        }

        public IProxy RetrieveProxy(string proxyName)
        {
            return proxies.TryGetValue(proxyName, out IProxy proxy) ? proxy : null;
        }

        public void RegisterCommand(string notificationName, Type commandType)
        {
            commands[notificationName] = commandType;
        }

        public void SendNotification(string notificationName, object body = null, string type = null)
        {
            var note = new Notification(notificationName, body, type);
            if (commands.TryGetValue(notificationName, out Type commandType))
            {
                ((ICommand)Activator.CreateInstance(commandType)).Execute(note);
            }
            // Handlers may register or remove mediators while this runs, hence the snapshot.
            foreach (IMediator mediator in mediators.ToArray())
            {
                if (interests.TryGetValue(mediator, out IList<string> names) && names.Contains(notificationName))
                {
                    mediator.HandleNotification(note);
                }
            }
        }
    }

    public class Notifier : INotifier
    {
        // Typed as the class, so both Facade.RegisterMediator(...) and Facade.Instance.SendNotification(...) compile.
        protected Facade Facade
        {
            get { return Facade.Instance; }
        }

        public virtual void SendNotification(string notificationName, object body = null, string type = null)
        {
            Facade.SendNotification(notificationName, body, type);
        }
    }

    public class SimpleCommand : Notifier, ICommand
    {
        public virtual void Execute(INotification notification)
        {
        }
    }

    public class Mediator : Notifier, IMediator
    {
        public const string NAME = "Mediator";

        public Mediator(string mediatorName, object viewComponent = null)
        {
            MediatorName = mediatorName ?? NAME;
            ViewComponent = viewComponent;
        }

        public string MediatorName { get; }
        public object ViewComponent { get; set; }

        public virtual IList<string> ListNotificationInterests()
        {
            return new List<string>();
        }

        public virtual void HandleNotification(INotification notification)
        {
        }

        public virtual void OnRegister()
        {
        }

        public virtual void OnRemove()
        {
        }
    }

    public class Proxy : Notifier, IProxy
    {
        public const string NAME = "Proxy";

        public Proxy(string proxyName, object data = null)
        {
            ProxyName = proxyName ?? NAME;
            Data = data;
        }

        public string ProxyName { get; }
        public object Data { get; set; }
    }
}
