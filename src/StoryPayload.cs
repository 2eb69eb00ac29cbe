/*
 * Carries a knot name, set through the constructor or the field.
 */
namespace PRIRETRO
{
    public class StoryPayload
    {
        public string KnotName;

        public StoryPayload()
        {
        }

        public StoryPayload(string knotName)
        {
            KnotName = knotName;
        }
    }
}
