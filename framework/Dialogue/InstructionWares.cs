/*
 * Runs story tags on registered wares. Each ware names an options type whose VerbAttribute gives
 * its verb. Handle splits a tag on spaces, takes the first ware whose verb equals the first word,
 * parses all the words into that type and hands the parsed object and the raw tag to Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommandLine;
using Commands;
using UnityEngine;

namespace Dialogue
{
    public abstract class InstructionWareBase
    {
        protected CommandManager CommandManager;

        protected InstructionWareBase(CommandManager commandManager)
        {
            CommandManager = commandManager;
        }

        public abstract Type GetVerbHandlingType();
        public abstract void Run(object typeVerb, string tag);
    }

    // A story tag is a command line: its first word names the verb of one ware's options type.
    public class InstructionWareCoordinator
    {
        private readonly List<(string verb, Type type, InstructionWareBase ware)> _wares = new();
        private readonly Parser _parser = new Parser(s => s.HelpWriter = null);

        public void AddWare(InstructionWareBase ware)
        {
            var type = ware.GetVerbHandlingType();
            // A type without VerbAttribute stores a null verb, which never matches a tag word.
            _wares.Add((type.GetCustomAttribute<VerbAttribute>()?.Name, type, ware));
        }

        public bool Handle(string tag)
        {
            var args = (tag ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0)
                return false;
            var (_, type, ware) = _wares.FirstOrDefault(w => w.verb == args[0]);
            if (ware == null)
                return false;
            // Parse errors are only logged; Handle still returns true because a ware matched.
            _parser.ParseArguments(args, type)
                .WithParsed(verb => ware.Run(verb, tag))
                .WithNotParsed(errors => Debug.LogWarning($"Bad story tag \"{tag}\": " + string.Join(", ", errors.Select(e => e.Tag))));
            return true;
        }
    }
}
