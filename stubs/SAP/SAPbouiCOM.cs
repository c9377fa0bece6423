// Stand-in for SAPbouiCOM, SAP Business One's UI API (the host program): the client's menus, its
// application and item events, the logged-in company and a status bar printed to the console.
namespace SAPbouiCOM
{
    using System;
    using System.Collections.Generic;

    public enum BoAppEventTypes
    {
        aet_ShutDown = 1,
        aet_CompanyChanged = 2
    }

    public delegate void _IApplicationEvents_AppEventEventHandler(BoAppEventTypes EventType);

    public delegate void _IApplicationEvents_ItemEventEventHandler(string FormUID, ref ItemEvent pVal, out bool BubbleEvent);

    public class ItemEvent
    {
        public string FormTypeEx { get; set; }
        public bool BeforeAction { get; set; }
    }

    public interface IMenus
    {
        bool Exists(string uniqueID);
        void RemoveEx(string uniqueID);
    }

    public interface IApplication
    {
        IMenus Menus { get; }
        Company Company { get; }
    }

    public class Menus : IMenus
    {
        private readonly Dictionary<string, string> _menus = new Dictionary<string, string>();

        public void Add(string uniqueID, string descricao)
        {
            _menus[uniqueID] = descricao;
        }

        public bool Exists(string uniqueID)
        {
            return _menus.ContainsKey(uniqueID);
        }

        public void RemoveEx(string uniqueID)
        {
            if (!_menus.Remove(uniqueID))
                throw new InvalidOperationException("Menu não encontrado: " + uniqueID);
        }
    }

    /// <summary>
    /// The company the client is logged into.
    /// </summary>
    public class Company
    {
        public string DatabaseName { get; set; } = "SBODEMOBR";
        public string UserName { get; set; } = "manager";
        public string SystemId { get; set; } = "0000000000000";
        public string InstallationId { get; set; } = "0000000000";
    }

    public class Application : IApplication
    {
        public event _IApplicationEvents_AppEventEventHandler AppEvent;

        public event _IApplicationEvents_ItemEventEventHandler ItemEvent;

        public Menus Menus { get; } = new Menus();

        IMenus IApplication.Menus => Menus;

        public Company Company { get; } = new Company();

        public void SetStatusBarMessage(string texto)
        {
            Console.WriteLine("[SAP] " + texto);
        }

        /// <summary>
        /// What the client does when it closes, changes company and so on.
        /// </summary>
        public void RaiseAppEvent(BoAppEventTypes tipo)
        {
            AppEvent?.Invoke(tipo);
        }

        /// <summary>
        /// What the client does when a form's item is used; false when a handler stopped it.
        /// </summary>
        public bool RaiseItemEvent(string formUID, ItemEvent evento)
        {
            var continuar = true;
            foreach (_IApplicationEvents_ItemEventEventHandler handler in ItemEvent?.GetInvocationList() ?? new Delegate[0])
            {
                handler(formUID, ref evento, out var bubble);
                continuar &= bubble;
            }

            return continuar;
        }
    }
}
