/*
 * Checks the launch: the intro movie with its camera and progress slider, the main menu after it,
 * and that encrypted prefs read back and refuse a hand-edited value.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests : HostTest
{
	[Fact]
	public void BootPlaysTheMovieThenLoadsTheMainMenuWithTheSlider()
	{
		string output = Start("wait 0.3", "show");
		// Anti-aliasing is expected to be 2 on four or more processor cores, and 0 otherwise.
		Assert.Contains("AA setting: " + (SystemInfo.processorCount >= 4 ? 2 : 0), output);
		Assert.Equal(300, Application.targetFrameRate);
		Assert.Contains("Playing movie CG.m4v", output);
		Assert.False(Find<Camera>("cam").enabled);
		Assert.Contains("slider PlayMovie/progress: 0\n", output);

		output = Do("wait 0.15", "show");
		Assert.True(Find<Camera>("cam").enabled);
		Assert.Contains("slider PlayMovie/progress: 0.3", output);
		Do("wait 0.2");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void EncryptedPrefsReadBackAndRefuseATamperedValue()
	{
		Assert.EndsWith("Hello World\n500\n500.457\n1\n", Start("add test", "wait 0.1"));

		Assert.Contains("label Menu/gemsLabel: 500\n", Start("wait 2", "show"));
		string prefs = Path.Combine(data, "PlayerPrefs.txt");
		// Replacing the stored 500 gems with 90000 in the prefs file must make the next launch
		// show 0 gems.
		File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("Gems\tint\t500", "Gems\tint\t90000"));
		Assert.Contains("label Menu/gemsLabel: 0\n", Start("wait 2", "show"));
	}
}
