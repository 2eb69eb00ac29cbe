using System.Linq;
using Commands;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Dialogue
{
    public abstract class DmPassive
    {
        protected readonly InkBasedDialogueManager Manager;

        protected DmPassive(InkBasedDialogueManager manager)
        {
            Manager = manager;
        }

        public AsyncReactiveProperty<bool> State { get; } = new AsyncReactiveProperty<bool>(false);

        public void Switch() => State.Value = !State.Value;

        internal abstract void Tick();
    }

    public class DmPassiveSet
    {
        private readonly DmPassive[] _passives;

        public DmPassiveSet(params DmPassive[] passives)
        {
            _passives = passives;
        }

        public T GetOfType<T>() where T : class => _passives.OfType<T>().FirstOrDefault();

        internal void AllOff()
        {
            foreach (var passive in _passives)
                passive.State.Value = false;
        }

        internal void Tick()
        {
            foreach (var passive in _passives)
                passive.Tick();
        }
    }

    // While on: finishes the typing and shows the next line instantly, a line every 0.1 s.
    public class SkipModeDmPassive : DmPassive
    {
        private float _next;

        public SkipModeDmPassive(InkBasedDialogueManager manager) : base(manager) { }

        internal override void Tick()
        {
            if (!State.Value || Time.time < _next)
                return;
            _next = Time.time + 0.1f;
            var chat = Manager.Chat;
            if (chat != null && chat.IsTyping())
                chat.FinishTyping();
            else
                Manager.TryContinueNow(true);
        }
    }

    // While on: continues once the line is typed and a pause has passed.
    public class AutoModeDmPassive : DmPassive
    {
        public const float Pause = 1.5f;
        private float _readyAt = -1;

        public AutoModeDmPassive(InkBasedDialogueManager manager) : base(manager) { }

        internal override void Tick()
        {
            var chat = State.Value ? Manager.Chat : null;
            if (!State.Value || (chat != null && chat.IsTyping()) || !Manager.IsLineAvailable())
            {
                _readyAt = -1;
                return;
            }
            if (_readyAt < 0)
                _readyAt = Time.time + Pause;
            if (Time.time >= _readyAt && Manager.TryContinueNow(false))
                _readyAt = -1;
        }
    }

    // Keeps the story state of its moment; undoing it puts that state (and the line shown) back.
    public class PlayerActionTagCommand : Command
    {
        [Inject] private IDialogueManager _dialogueManager;
        private InkBasedDialogueManager.Snapshot _snapshot;
        private static int _lastFrame = -1;
        private static CommandManager _lastManager;

        internal static void Record() => Create<PlayerActionTagCommand>().Execute(true);

        // Kept only with a line on show, once a frame (a click records, then asks to continue)
        // and not where the last one was taken (a click at open choices).
        protected override UniTask<bool> ExecuteInternal()
        {
            var again = _lastFrame == Time.frameCount && _lastManager == _commandManager;
            _lastFrame = Time.frameCount;
            _lastManager = _commandManager;
            _snapshot = (_dialogueManager as InkBasedDialogueManager)?.TakeSnapshot();
            var previous = _commandManager?.History.LastOrDefault(c => c != this && c is PlayerActionTagCommand) as PlayerActionTagCommand;
            return UniTask.FromResult(!again && _snapshot?.Sentence != null && previous?._snapshot?.StoryJson != _snapshot.StoryJson);
        }

        protected override void UndoInternal()
        {
            if (_snapshot != null)
                (_dialogueManager as InkBasedDialogueManager)?.RestoreSnapshot(_snapshot);
        }
    }
}
