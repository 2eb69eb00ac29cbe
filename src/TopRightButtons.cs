/*
 * A top-right panel of buttons, with an extender that shows and hides the button content. There
 * are also three buttons that open the relations, map and quests windows. Each window button
 * publishes a SwitchWindowSignal naming the window instance to push and its UI type. Every one
 * asks for medium aggression and a dismissible window. The L key opens the quests window and the R
 * key opens relations, through the same methods the buttons call. _extended records the last
 * extend or retract request, which is how ExtenderClick chooses its action.
 */
using System.Threading;
using Architecture;
using Cysharp.Threading.Tasks;
using MessagePipe;
using Questing;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;

namespace PRIRETRO
{
    public class TopRightButtons : MonoBehaviour
    {
        [SerializeField] private ViewMono ExtenderViewMono;
        [SerializeField] private ViewMono ButtonsContentViewMono;
        
        /// <summary>
        /// Changes when Extend or Dextend is called, before their animations finish.
        /// </summary>
        public bool IsExtended
        {
            get { return _extended; }
        }
        private bool _extended = false;
        
        private CancellationTokenSource _extenderCts;

        [Space(20)]
        [Space(20)]
        [SerializeField] private ViewMono RelationsButtonView;
        [SerializeField] private ViewMono RelationsView;
        [SerializeField] private WindowMono RelationsWindow;

        [Space(20)]
        [SerializeField] private ViewMono MapButtonView;
        [SerializeField] private ViewMono MapView;
        [SerializeField] private WindowMono MapWindow;

        [Space(20)]
        [SerializeField] private ViewMono QuestsButtonView;
        [SerializeField] private ViewMono QuestsView;
        [SerializeField] private WindowMono QuestsWindow;
        
        [Space(20)]
        [Inject] IPublisher<SwitchWindowSignal> _switchWindowSignal;

        private void Update()
        {
            // Key presses are checked every frame, so the shortcuts work whether or not the panel
            // is extended.
            if (Keyboard.current.lKey.wasPressedThisFrame)
            {
                QuestsClick();
            }

            if (Keyboard.current.rKey.wasPressedThisFrame)
            {
                RelationsClick();
            }
        }

        public void ExtenderClick()
        {
            if (!IsExtended)
            {
                Extend();
            }
            else
            {
                Dextend();
            }
        }

        public void Extend()
        {
            // The flag is set first, so a second click during the opening animations retracts the
            // panel.
            _extended = true;
            
            // Both views animate at the same time; neither is awaited.
            ButtonsContentViewMono.OpenAsync().Forget();
            ExtenderViewMono.OpenAsync().Forget();
            
            
        }

        public void Dextend()
        {
            _extended = false;
            
            ButtonsContentViewMono.CloseAsync().Forget();
            ExtenderViewMono.CloseAsync().Forget();
        }
        
        public void RelationsClick()
        {
            // The window comes from the serialized instance and is not created here;
            // RelationCardsUI is the type named for the push.
            var signal = new SwitchWindowSignal()
            {
                instatiatedInstance = this.RelationsWindow, dismissibleWindow = true,
                typeOfWindowToPush = typeof(RelationCardsUI),
                WindowAgressionEntry = WindowAgressionEntry.MediumAgression
            };
            
            _switchWindowSignal.Publish(signal);
        }
        public void MapClick()
        {
            var signal = new SwitchWindowSignal()
            {
                instatiatedInstance = this.MapWindow, dismissibleWindow = true,
                typeOfWindowToPush = typeof(MapUI),
                WindowAgressionEntry = WindowAgressionEntry.MediumAgression
            };
            
            _switchWindowSignal.Publish(signal);
        }
        /// <summary>
        /// Also triggered by the L key in Update.
        /// </summary>
        public void QuestsClick()
        {
            var signal = new SwitchWindowSignal()
            {
                instatiatedInstance = this.QuestsWindow, dismissibleWindow = true,
                typeOfWindowToPush = typeof(QuestPanelUI),
                WindowAgressionEntry = WindowAgressionEntry.MediumAgression
            };
            
            _switchWindowSignal.Publish(signal);
        } 
        
    }
}
