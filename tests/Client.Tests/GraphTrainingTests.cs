using UnityEngine;
using Xunit;

public class GraphTrainingTests
{
    private class OpenGraphTraining : MonoBehaviour
    {
        private void Update()
        {
            SVClient.instance.SVAddUser("Tester", null);
            SVClient.instance.SVSetUser("Tester");
            Nav.instance.OpenSection(Nav.Section.GraphTraining);
            enabled = false;
        }
    }

    [Fact]
    public void Explore()
    {
        string script = System.IO.File.ReadAllText("/work/scratch/graphs/script.txt");
        string printed = PlayerRun.Run(script, scenes: () =>
            Player.RegisterScene("MainMenu", () => new GameObject("Main Menu").AddComponent<OpenGraphTraining>()));
        System.IO.File.WriteAllText("/work/scratch/graphs/out.txt", printed + "\n--- errors\n" + PlayerRun.Errors);
    }
}
