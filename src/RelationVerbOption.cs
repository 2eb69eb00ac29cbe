/*
 * Options for the Relation dialogue verb: a required character id, a meet flag defaulting to
 * false, and XP defaulting to 0.
 */
using CommandLine;

namespace PRIRETRO
{
    [Verb("Relation")]
    public class RelationVerbOption
    {
        [Option('i', "id", Required = true)]
        public string Id { get; set; }

        [Option('m', "meet", Default = false, Required = false)]
        public bool Meet { get; set; }
        
        [Option('x', "xp", Default = 0, Required = false)]
        public int XP { get; set; }
    }
}
