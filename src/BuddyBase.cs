using UnityEngine;

/// <summary>
/// One living cell: a body tinted in its team's colour, with a blob overlay that joins it to its
/// same-team neighbours.
/// </summary>
public class BuddyBase : MonoBehaviour
{
    private int _team;


    // managed in Unity Editor
    public SpriteRenderer Body;     // on the buddy's object
    public SpriteRenderer Blob;     // on a child



    public void SetTeam(int team, Color colour)
    {
        _team = team;
        Body.color = colour;
        Blob.color = colour;
    }

    public int GetTeam() { return _team; }

    /// <summary>
    /// null clears the overlay, for a buddy with no same-team neighbour.
    /// </summary>
    public void SetBlob(Sprite blob) { Blob.sprite = blob; }

    /// <summary>
    /// Faces a friend it has spotted: the body is flipped when the friend lies to its left.
    /// </summary>
    public void LookAt(Vector3 position) { Body.flipX = position.x < transform.position.x; }

    /// <summary>
    /// Turns back to the resting facing each tick, so a look lasts one tick.
    /// </summary>
    public void OnStep() { Body.flipX = false; }

    /// <summary>
    /// Nothing in the game moves a buddy, so it travels nowhere but where it stands.
    /// </summary>
    public Vector3 GetTravelDest() { return transform.position; }
}
