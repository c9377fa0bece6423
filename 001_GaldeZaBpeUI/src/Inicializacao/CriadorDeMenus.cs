using Nampula.DI;
using Nampula.UI;

namespace GaldeZa.Bpe.UI.Inicializacao.Menus
{
    public interface ICriadorDeMenus
    {
        void CreateMenus();

        void AddFormSystemHandler();
    }

    /// <summary>
    /// Adds the add-on's menu to SAP and joins the system-form manager to SAP's item events.
    /// </summary>
    public class CriadorDeMenus : ICriadorDeMenus
    {
        public const string MenuId = "TXBPE_MNU";

        public void CreateMenus()
        {
            ApplicationSAP.GetInstance().SAPApp.Menus.Add(MenuId, "BP-e TM");
        }

        public void AddFormSystemHandler()
        {
            ApplicationSAP.GetInstance().SAPApp.ItemEvent += FormSystemManager.Instance().ItemEvent;
        }
    }
}
