/*
 * Steps an ambient bird through its whole visit by calling RunBird with a steady 0.05 s step,
 * checking its stage and position after each phase: it flies to the perch, lands exactly on it,
 * leaves once time has jumped far ahead, and ends above the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace DesktopMeadow.Tests;

public class BirdTests
{
    [Fact]
    public void AmbientBirdFliesInPerchesThenLeaves()
    {
        AmbientBird bird = AmbientBird.CreateBird(1280, 0, (IntPtr)7);
        var perch = new Vector2(300, 200);
        Assert.Equal(AmbientBird.Stage.FlyIn, bird.curStage);

        float time = 0;
        for (int i = 0; i < 1000 && bird.curStage == AmbientBird.Stage.FlyIn; i++)
            bird.RunBird(perch, time += 0.05f, 0.05f);
        Assert.Equal(AmbientBird.Stage.Land, bird.curStage);
        Assert.Equal(perch, bird.position);

        // The test relies on a single call with the time 46 s past the last step to move the bird
        // from Land to Leave.
        bird.RunBird(perch, time + 46, 0.05f);
        Assert.Equal(AmbientBird.Stage.Leave, bird.curStage);
        for (int i = 0; i < 1000 && bird.curStage == AmbientBird.Stage.Leave; i++)
            bird.RunBird(perch, time += 0.05f, 0.05f);
        Assert.Equal(AmbientBird.Stage.END, bird.curStage);
        Assert.Equal(-100, bird.position.Y);
    }
}
