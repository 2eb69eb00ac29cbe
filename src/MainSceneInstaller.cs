/*
 * Zenject installer for the main scene's UI. InstallBindings registers three serialized UI
 * components as IInitializable, so the container calls their Initialize methods. It also binds six
 * view components under string ids, so other classes can inject them by id. Start then writes the
 * same six references directly into the injected UIManager. The two VNBottomLineButtonsMenu fields
 * are set separately in the inspector: the first is bound as IInitializable, and the second is
 * bound by id and handed to UIManager.
 */
using Dialogue;
using PRIRETRO;
using Questing;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace PRIRETRO
{
    public class MainSceneInstaller : MonoInstaller
    {
        [SerializeField] private VNBottomLineButtonsMenu VNBottomLineButtonsMenu;

        [SerializeField] private QuestPanelUI QuestPanelUI;

        [SerializeField] private RelationCardsUI relationCardsUI;

        [SerializeField] TopRightButtons TRButtonsPanelView;
        [SerializeField] VNBottomLineButtonsMenu  BottomVNButtonsView;
        [SerializeField] ClickPlace ClickPlace;
        [SerializeField] ChoiceScreenLayer ChoiceScreenLayer;
        [SerializeField] HistoryChatUIMono historyChatUIMono;
        [SerializeField] ChatBaseUI BottomLayerChatPlace;
        
        /// <summary>
        /// Filled by injection on the installer. Start reads it, so it must be resolvable when the
        /// installer is injected.
        /// </summary>
        [Inject] UIManager _uiManager;
        
        public override void InstallBindings()
        {
            // RelationCardsUI creates its card list in its Initialize, which this binding causes
            // the container to call.
            Container.Bind<IInitializable>().To<VNBottomLineButtonsMenu>().FromInstance(VNBottomLineButtonsMenu);
            Container.Bind<IInitializable>().To<QuestPanelUI>().FromInstance(QuestPanelUI);
            Container.Bind<IInitializable>().To<RelationCardsUI>().FromInstance(relationCardsUI);

            //bind it to id for not touching IUIManager class
            Container.Bind<TopRightButtons>().WithId("TopRightButtons").FromInstance(TRButtonsPanelView);
            // Each id must match the Id of the inject attribute that requests it. The
            // HistoryChatUIMono instance is bound as "HistoryPanelUIMono", which differs from its
            // field name.
            Container.Bind<VNBottomLineButtonsMenu>().WithId("VNBottomLineButtonsMenu").FromInstance(BottomVNButtonsView);
            Container.Bind<ClickPlace>().WithId("ClickPlace").FromInstance(ClickPlace);
            Container.Bind<ChoiceScreenLayer>().WithId("ChoiceScreenLayer").FromInstance(ChoiceScreenLayer);
            Container.Bind<HistoryChatUIMono>().WithId("HistoryPanelUIMono").FromInstance(historyChatUIMono);
            Container.Bind<ChatBaseUI>().WithId("BottomChat").FromInstance(BottomLayerChatPlace);
        }

        /// <summary>
        /// Copies the same instances into UIManager fields, so they are reachable both through the
        /// container ids and through UIManager.
        /// </summary>
        public override void Start()
        {
            _uiManager.TRButtonsPanelView = TRButtonsPanelView;
            _uiManager.BottomVNButtonsView = BottomVNButtonsView;
            _uiManager.ClickPlace = ClickPlace;
            _uiManager.ChoiceScreenLayer = ChoiceScreenLayer;
            _uiManager.HistoryChatUIMono = historyChatUIMono;
            _uiManager.BottomLayerChatPlace = BottomLayerChatPlace;
        }
    }
    
    
}
