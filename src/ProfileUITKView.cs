/*
 * A player's profile: avatar, name, level, grade and how long they have played.
 */
using UnityEngine.UIElements;
using NewUI;

public class ProfileUITKView : UITKView<ProfileUITKView>
{
    public void Show(Player p)
    {
        VisualElement body = Sheet(p.Name, "profile-sheet");
        body.Add(UITK.Avatar(p, "profile-av"));
        body.Add(UITK.L("profile-lvl komik", T._("Level {0}", p.LevelNumber)));
        if (!string.IsNullOrEmpty(p.Grade)) body.Add(UITK.L("profile-grade", T._(p.Grade)));
        if (p.RegistrationTime > 0)
            body.Add(UITK.L("profile-since", T._("Playing for {0} days", (AcuteUtils.Timestamp - p.RegistrationTime) / 86400)));
    }
}
