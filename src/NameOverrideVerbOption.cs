/*
 * Options for the characterNameOverride dialogue verb: a required id, an optional new name, and a
 * mode that defaults to ADD.
 */
using CommandLine;
using JetBrains.Annotations;

namespace PRIRETRO
{
    [Verb("characterNameOverride")]
    public class NameOverrideVerbOption
    {
        [Option('i', "id", Required = true)]
        public string Id { get; set; }

        [Option('n', "new-name", Required = false), CanBeNull] 
        public string NewName { get; set; }
        
        [Option('m', "mode", Default = "ADD", Required = false)]
        public string Mode { get; set; }
    }
    
}
