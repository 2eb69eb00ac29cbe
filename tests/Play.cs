using System.IO;
using Player;
using Zenject;

namespace Tests
{
    // What the tests share: a run that saves into a fresh folder of its own, and the project's services.
    static class Play
    {
        public static GameRunner Start(string scene, string saves = null)
        {
            System.Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saves ?? Directory.CreateTempSubdirectory().FullName);
            return GameRunner.Start(scene);
        }

        public static T Get<T>() => ProjectContext.Instance.Container.Resolve<T>();
    }
}
