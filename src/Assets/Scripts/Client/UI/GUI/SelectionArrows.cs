/*
 * Places four arrow sprites around a selected footprint and sizes them by whether it spans more
 * than one cell on either axis.
 */
using UnityEngine;

public class SelectionArrows : MonoBehaviour {

  public UISprite UpArrow;
  public UISprite RightArrow;
  public UISprite LeftArrow;
  public UISprite DownArrow;
  public float Height = 1.25f;
  public float BuildingScale = 1.0f;
  public float TrapScale = .75f;

  public void SetBuildingFootprint(IntVector2 footprint) {
    // Each arrow sits at the midpoint of a footprint edge, offset by Height along negative z; a
    // 3x2 footprint puts Right at x 1.5 and Up at y 1.
    UpArrow.transform.localPosition = new Vector3(0, footprint.y / 2.0f, -Height);
    LeftArrow.transform.localPosition = new Vector3(-footprint.x / 2.0f, 0, -Height);
    RightArrow.transform.localPosition = new Vector3(footprint.x / 2.0f, 0, -Height);
    DownArrow.transform.localPosition = new Vector3(0, -footprint.y / 2.0f, -Height);

    float scalar = footprint.x > 1 || footprint.y > 1 ? BuildingScale : TrapScale;
    ModifyScale(UpArrow.transform, scalar);
    ModifyScale(RightArrow.transform, scalar);
    ModifyScale(LeftArrow.transform, scalar);
    ModifyScale(DownArrow.transform, scalar);
  }

  /// <summary>
  /// Sets the x and y magnitudes but keeps each axis's sign, so mirrored arrows stay mirrored; z is
  /// left unchanged.
  /// </summary>
  private void ModifyScale(Transform transform, float scalar) {
    Vector3 modifiedScale = transform.localScale;
    modifiedScale.x = scalar * Mathf.Sign(transform.localScale.x);
    modifiedScale.y = scalar * Mathf.Sign(transform.localScale.y);
    transform.localScale = modifiedScale;
  }
}
