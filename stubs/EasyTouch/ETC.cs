// Stand-in for EasyTouch Controls (ETCJoystick, ETCButton, ETCAxis) as the app modified it (DirectAction with
// Forword/Back/Left/Right/happyJump). Plain: axes keep their speed and value; gravity returns the value to rest.
using UnityEngine;

public partial class ETCAxis
{
    public enum DirectAction { Forword, Back, Left, Right, happyJump }
    public float speed;
    public float axisValue;
    public bool isJump;
    public void DoGravity() => axisValue = 0;
}

public partial class ETCJoystick : MonoBehaviour
{
    public ETCAxis axisX = new ETCAxis(), axisY = new ETCAxis();
}

public partial class ETCButton : MonoBehaviour
{
    public ETCAxis axis = new ETCAxis();
}
