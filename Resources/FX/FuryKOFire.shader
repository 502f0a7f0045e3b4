// The Fury KO fire filter (NewUI.FuryKOFire): pass 0 the flames, pass 1 the burn. No renderer runs
// here, so this file only has to exist for Resources.Load<Shader>("FX/FuryKOFire") to find it.
Shader "FX/FuryKOFire"
{
    SubShader
    {
        Pass { Name "FLAMES" }
        Pass { Name "BURN" }
    }
}
