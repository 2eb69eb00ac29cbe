using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Zenject;

namespace Commands
{
    // Keeps the project container so commands can be built with their [Inject] members filled.
    public class Zen
    {
        public static DiContainer Container { get; private set; }

        [Inject]
        void Construct(DiContainer container) => Container = container;
    }

    public abstract class Command
    {
        [Inject] protected CommandManager _commandManager;

        public static T Create<T>() where T : Command =>
            Zen.Container != null ? Zen.Container.Instantiate<T>() : Activator.CreateInstance<T>();

        // A recorded command enters the CommandManager's history (dropped again if it fails).
        public async UniTask<bool> Execute(bool record)
        {
            var manager = record ? _commandManager ?? Zen.Container?.TryResolve<CommandManager>() : null;
            manager?.Record(this);
            var done = await ExecuteInternal();
            if (!done) manager?.Forget(this);
            return done;
        }

        internal void Undo() => UndoInternal();

        protected abstract UniTask<bool> ExecuteInternal();

        protected abstract void UndoInternal();
    }

    public class CommandManager
    {
        readonly List<Command> _history = new List<Command>();

        public IReadOnlyList<Command> History => _history;

        public void Record(Command command) => _history.Add(command);

        public void Forget(Command command) => _history.Remove(command);

        public void CleanHistory() => _history.Clear();

        // Undoes commands from the newest back to the newest command of type T (that one too when
        // inclusive); undone commands leave the history when removeUndone. False when no T exists.
        public bool UndoFromIndexUntilType<T>(bool inclusive, bool removeUndone) where T : Command
        {
            var found = _history.FindLastIndex(c => c is T);
            if (found < 0) return false;
            var stop = inclusive ? found : found + 1;
            for (var i = _history.Count - 1; i >= stop; i--)
            {
                var command = _history[i];
                if (removeUndone) _history.RemoveAt(i);
                command.Undo();
            }
            return true;
        }
    }
}
