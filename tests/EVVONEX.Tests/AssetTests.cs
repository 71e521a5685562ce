/*
 * Checks that asset requests finish only as frames are pumped. A built-in prefab request and a
 * load of an unknown bundle are queued in a started town, and each reports its outcome through its
 * own callback.
 */
using EVVONEX.Unity;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  /// <summary>
  /// Sharing the "frame loop" collection keeps xUnit from running these tests in parallel with the
  /// others in it.
  /// </summary>
  [Collection("frame loop")]
  public class AssetTests
  {
    // Hammer pumps AssetManager each frame: a built-in resource arrives through the caller's callback, an unknown bundle fails.
    [Fact]
    public void RequestsFinishThroughTheFrameLoop()
    {
      using var server = new GameServer.LocalGameServer();
      var root = TestGame.StartTown(server);
      GameObject loaded = null;
      IAssetRequest<AssetBundle> failed = null;
      var request = AssetManager.RequestAsset<GameObject>("UI/DFDialogs/HUD/TargetIndicator", req => loaded = req.asset);
      AssetManager.LoadAssetBundle("no-such-bundle", req => failed = req);
      for (int i = 0; i < 5 && (loaded == null || failed == null); i++) PlayerLoop.RunFrame();
      TestGame.End(root);

      Assert.Equal("TargetIndicator", loaded.name);
      Assert.Equal(AssetRequestStatus.Succeeded, request.status);
      Assert.Equal(AssetRequestStatus.Failed, failed.status);
      Assert.Contains("no-such-bundle", failed.error);
    }
  }
}
