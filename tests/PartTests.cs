/*
 * Tests the mod's parts one at a time: phase bookkeeping in DaoProgress, the mask orbiter, the OBJ
 * reader, material picking, the backdrop, the mask anchor and dialogue. The constructor restarts
 * the game for each test. Several tests first write fixture files under Plugin.ModDirectory and
 * then load them by relative path. Frames.Step is called before a transform is read, so that
 * per-frame components have updated it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiskCardGame;
using UnityEngine;
using Xunit;

namespace DaoTrinityBoss.Tests;

public class PartTests
{
    public PartTests() { Game.Start(); }

    [Fact]
    public void ProgressClampsTheBossAndStopsAtItsLastPhase()
    {
        // A negative boss index clamps to boss 0, which starts at phase 1.
        DaoProgress.BeginBoss(-2);
        Assert.Equal((0, 1), (DaoProgress.BossIndex, DaoProgress.PhaseIndex));
        // Boss 1 runs from phase 3 to 4. The second advance fails and leaves both the phase and
        // the TurnsInPhase value of 5 untouched.
        DaoProgress.BeginBoss(1);
        Assert.True(DaoProgress.AdvancePhase());
        DaoProgress.TurnsInPhase = 5;
        Assert.False(DaoProgress.AdvancePhase());
        Assert.Equal((4, 5), (DaoProgress.PhaseIndex, DaoProgress.TurnsInPhase));

        // An index past the end clamps to boss 3, whose phases run 7 to 9, so two advances succeed
        // and the third fails at 9.
        DaoProgress.BeginBoss(9);
        Assert.Equal((3, 7), (DaoProgress.BossIndex, DaoProgress.PhaseIndex));
        Assert.True(DaoProgress.AdvancePhase() && DaoProgress.AdvancePhase());
        Assert.False(DaoProgress.AdvancePhase());
        Assert.Equal(9, DaoProgress.PhaseIndex);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void OrbiterMasksBecome3DModelsOnlyInChallengeMode(bool challenge)
    {
        SaveFile.IsAscension = challenge;
        var orbiter = new GameObject("Orbiter").AddComponent<LeshyMaskOrbiter>();
        orbiter.transform.localScale = Vector3.one * 0.8f;
        // Three sprites always exist. In challenge mode they are disabled and three meshes are
        // added, each sized so its world height (lossy scale times mesh bounds) equals the
        // orbiter's 0.8 scale.
        orbiter.SpawnMasks();

        SpriteRenderer[] sprites = orbiter.GetComponentsInChildren<SpriteRenderer>(true);
        MeshFilter[] models = orbiter.GetComponentsInChildren<MeshFilter>(true);
        Assert.Equal(3, sprites.Length);
        Assert.All(sprites, s => Assert.Equal(!challenge, s.enabled));
        Assert.Equal(challenge ? 3 : 0, models.Length);
        Assert.All(models, m => Assert.Equal(0.8f, m.transform.lossyScale.y * m.sharedMesh.bounds.size.y, 4));
    }

    [Fact]
    public void ObjReaderMirrorsScalesAndSplitsByMaterial()
    {
        string relative = "art/models/test_reader.obj";
        // There are four vertices, with y from 2 to 6. The first face uses negative indices that
        // count back from the last vertex, so -4 to -1 name the same four vertices as 1 to 4. The
        // unused material has no faces and must not appear.
        File.WriteAllLines(Path.Combine(Plugin.ModDirectory, relative), new[]
        {
            "v 0 2 0", "v 1 2 0", "v 1 6 0", "v 0 6 0",
            "usemtl unused", "usemtl back", "f -4 -3 -2 -1", "usemtl front", "f 1 2 3", "usemtl back", "f 1 3 4",
        });
        DaoModel model = DaoObj.LoadModel(relative);

        // Material names are kept in order of first use by a face, and a repeated usemtl adds to
        // the existing submesh instead of making a new one.
        Assert.Equal(new List<string> { "back", "front" }, model.MaterialNames);
        // x is mirrored, so every triangle's winding is reversed. The quad fans from its first
        // vertex into 0,2,1 and 0,3,2, back's later face f 1 3 4 adds 0,3,2, and front's f 1 2 3
        // becomes 0,2,1.
        Assert.Equal(new[] { 0, 2, 1, 0, 3, 2, 0, 3, 2 }, model.Mesh.GetTriangles(0));
        Assert.Equal(new[] { 0, 2, 1 }, model.Mesh.GetTriangles(1));
        // The 4-unit height from y 2 to 6 is scaled to 1.
        Assert.Equal(1f, model.Mesh.bounds.size.y, 5);
        Assert.True(model.Mesh.vertices[1].x < model.Mesh.vertices[0].x);
        // A missing file yields null instead of throwing.
        Assert.Null(DaoObj.LoadModel("art/models/missing.obj"));
    }

    [Fact]
    public void MaterialsArePickedByName()
    {
        // Body textures of their own widths tell which file each material took.
        string[] suffixes = { "_front", "_back", "_edge" };
        for (int i = 0; i < suffixes.Length; i++)
        {
            byte[] header = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, (byte)(i + 2), 0, 0, 0, 1 };
            File.WriteAllBytes(Path.Combine(Plugin.ModDirectory, "art/tex/testbody" + suffixes[i] + ".png"), header);
        }
        // GoldFront resolves to Dao_Gold rather than to front, and eye resolves to Dao_Pupil. The
        // other names keep their own text after Dao_.
        Material[] m = DaoMaterials.Build("hongmeng", "testbody", new List<string> { "GoldFront", "glow", "eye", "front", "back", "edge", "skin" });

        Assert.Equal(new[] { "Dao_Gold", "Dao_Glow", "Dao_Pupil", "Dao_front", "Dao_back", "Dao_edge", "Dao_skin" }, m.Select(x => x.name));
        // The widths read from the last four materials show which body file each of front, back,
        // edge and skin loaded.
        Assert.Equal(new[] { 1, 3, 4, 2 }, m.Skip(3).Select(x => x.mainTexture.width));
    }

    [Fact]
    public void BackdropFillsTheViewWithOverscanAndOnlyForPhasesWithAPicture()
    {
        DaoBackdrop.ShowForPhase(1);
        Frames.Step();
        var backdrop = Object.FindObjectOfType<DaoBackdropFollower>();
        Camera camera = Camera.main;
        // The expected height is the frustum height at distance 14, 2·d·tan(fov/2), times the 1.06
        // overscan; the width applies the camera aspect the same way.
        float height = 2f * 14f * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        Assert.Equal(height * 1.06f, backdrop.transform.localScale.y, 3);
        Assert.Equal(height * camera.aspect * 1.06f, backdrop.transform.localScale.x, 3);
        Assert.Equal(14f, (backdrop.transform.position - camera.transform.position).z, 3);

        // Phase 6 has no picture, so showing it removes phase 1's backdrop instead of keeping it.
        DaoBackdrop.ShowForPhase(6);
        Assert.Null(Object.FindObjectOfType<DaoBackdropFollower>());
    }

    [Theory]
    [InlineData(1f, 0.45f)]
    [InlineData(10f, 1.1f)]
    public void MaskAnchorSizesToTheSkullWithinItsBounds(float skullHeight, float expected)
    {
        while (Object.FindObjectOfType<BossSkull>() is BossSkull old) Object.Destroy(old.gameObject);
        GameObject skull = GameObject.CreatePrimitive(PrimitiveType.Quad);
        skull.AddComponent<BossSkull>();
        skull.transform.localScale = new Vector3(1f, skullHeight, 1f);
        var anchor = new GameObject("Mask").AddComponent<DaoMaskAnchor>();

        // One frame lets the anchor size itself to the skull before its scale is read.
        Frames.Step();
        // A tenfold taller skull gives 1.1 rather than 4.5, so the anchor's scale is held within
        // bounds instead of following the skull.
        Assert.Equal(expected, anchor.transform.localScale.y, 4);
        Object.Destroy(skull);
        Object.Destroy(anchor.gameObject);
    }

    [Fact]
    public void DialogueFormatsOnlyWithArgumentsAndSkipsEmptyLines()
    {
        // An empty entry and a null entry check that blank lines are skipped.
        DaoDialogue.Lines["test"] = new[] { "第{0}回", "", null };
        Game.Run(DaoDialogue.Say("test", 3));
        Game.Run(DaoDialogue.Say("test"));
        // Called with an argument, the line has {0} filled in; without one, it is shown verbatim,
        // braces included.
        Assert.Equal(new[] { "第3回", "第{0}回" }, Game.Shown);
        Assert.Equal("", DaoDialogue.First("victory"));
    }
}
