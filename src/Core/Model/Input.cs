/*
 * Maps screen positions to dungeon tiles and back through the scene's CameraController, and routes
 * touch gestures to the enabled MonoBehaviours that implement IInputListener. Each gesture helper
 * (Tap, Hold, Move, End) sends a fixed sequence of listener calls through Dispatch, which stops at
 * the first listener that returns true. The camera and the listeners are looked up again on every
 * call, so nothing is cached between touches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Receives touches on the dungeon; the first listener that returns true handles a touch.
public interface IInputListener
{
    bool OnTouchBegan(int touchId, Vector2 screenPos);
    bool OnTouchContinued(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove);
    bool OnTouchMoved(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove);
    void OnTouchEnded(int touchId);
    bool OnTap(int touchId, Vector2 screenPos);
    bool OnHold(int touchId, Vector2 screenPos);
    void OnUIClick();
}

// Base of the dungeon's input components; a listener that is not interested returns false.
public abstract class InputListener : MonoBehaviour, IInputListener
{
    public virtual bool OnTouchBegan(int touchId, Vector2 screenPos) { return false; }
    public virtual bool OnTouchContinued(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove) { return false; }
    public virtual bool OnTouchMoved(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove) { return false; }
    public virtual void OnTouchEnded(int touchId) { }
    public virtual bool OnTap(int touchId, Vector2 screenPos) { return false; }
    public virtual bool OnHold(int touchId, Vector2 screenPos) { return false; }
    public virtual void OnUIClick() { }
}

// Turns screen touches into tiles and hands them to the active IInputListener components. The
// screen looks down on the camera's LookAt point; one tile is PixelsPerTile pixels wide.
public static class InputController
{
    /// <summary>
    /// Touch id that the gesture helpers use when the caller passes none.
    /// </summary>
    public const int c_heldTouchId = 0;

    private static float PixelsPerTile
    {
        get
        {
            CameraController camera = UnityEngine.Object.FindObjectOfType<CameraController>();
            // Height is clamped to at least 1 so the division stays finite. Without a camera, 10
            // tiles span the screen height; for example, a 1080-pixel screen and Height 10 give
            // 108 pixels per tile.
            float height = camera != null ? Mathf.Max(1f, camera.Height) : 10f;
            return Screen.height / height;
        }
    }

    private static Vector3 LookAt
    {
        get
        {
            CameraController camera = UnityEngine.Object.FindObjectOfType<CameraController>();
            return camera != null ? camera.LookAt : Vector3.zero;
        }
    }

    public static IntVector2 GetTileFromScreenPos(Vector2 screenPos)
    {
        Vector3 look = LookAt;
        // Screen y maps to world z. Example: a 1920x1080 screen, LookAt (5,0,5) and 108 px per
        // tile turn a tap at (1068,540) into x = 5 + 108/108 = 6 and z = 5, which is tile (6,5).
        float x = look.x + (screenPos.x - Screen.width * 0.5f) / PixelsPerTile;
        float z = look.z + (screenPos.y - Screen.height * 0.5f) / PixelsPerTile;
        return new IntVector2(Mathf.FloorToInt(x), Mathf.FloorToInt(z));
    }

    public static Vector2 TileToScreenPos(IntVector2 tile)
    {
        Vector3 look = LookAt;
        // Inverse of GetTileFromScreenPos, aimed at the tile's centre (+0.5). Tile (6,5) in the
        // example above maps to ((6.5-5)*108+960, (5.5-5)*108+540) = (1122,594).
        return new Vector2((tile.x + 0.5f - look.x) * PixelsPerTile + Screen.width * 0.5f, (tile.y + 0.5f - look.z) * PixelsPerTile + Screen.height * 0.5f);
    }

    public static DungeonCube GetCubeFromScreenPos(Vector2 screenPos)
    {
        return GameManager.Layout != null ? GameManager.Layout[GetTileFromScreenPos(screenPos)] : null;
    }

    public static IntVector2 GetCenterScreenTile()
    {
        return GetTileFromScreenPos(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
    }

    private static bool Dispatch(Func<IInputListener, bool> handler)
    {
        // Listeners are tried in the order FindObjectsOfType returns them, so this code does not
        // fix which of two interested listeners wins.
        foreach (UnityEngine.Object listener in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
        {
            IInputListener input = listener as IInputListener;
            // Disabled components are skipped; the cast to Behaviour holds because every object
            // found is a MonoBehaviour.
            if (input != null && ((Behaviour)listener).enabled && handler(input))
                return true;
        }
        return false;
    }

    public static bool Tap(Vector2 screenPos, int touchId = c_heldTouchId)
    {
        // The result of OnTouchBegan is ignored. OnTap stops at the first listener that handles
        // it, and OnTouchEnded reaches every listener because that lambda always returns false.
        Dispatch(l => l.OnTouchBegan(touchId, screenPos));
        bool handled = Dispatch(l => l.OnTap(touchId, screenPos));
        Dispatch(l => { l.OnTouchEnded(touchId); return false; });
        return handled;
    }

    public static bool Hold(Vector2 screenPos, int touchId = c_heldTouchId)
    {
        Dispatch(l => l.OnTouchBegan(touchId, screenPos));
        // Hold sends no OnTouchEnded, so the caller has to call End when the touch lifts.
        return Dispatch(l => l.OnHold(touchId, screenPos));
    }

    public static bool Move(Vector2 screenPos, Vector2 delta, bool firstMove, int touchId = c_heldTouchId)
    {
        // Only OnTouchMoved decides the result and stops at its handler; OnTouchContinued is still
        // dispatched afterwards and its result is ignored.
        bool handled = Dispatch(l => l.OnTouchMoved(touchId, screenPos, delta, firstMove));
        Dispatch(l => l.OnTouchContinued(touchId, screenPos, delta, firstMove));
        return handled;
    }

    public static void End(int touchId = c_heldTouchId)
    {
        Dispatch(l => { l.OnTouchEnded(touchId); return false; });
    }
}
