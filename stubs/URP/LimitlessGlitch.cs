// Stand-in for the Limitless Glitch URP post effects (global namespace): volume components with the parameters the project sets, as plain state.
using UnityEngine.Rendering;

public class Limitless_Glitch1 : VolumeComponent { public FloatParameter speed = new FloatParameter(1f); }
public class LimitlessGlitch6 : VolumeComponent { }
public class LimitlessGlitch7 : VolumeComponent { }
public class LimitlessGlitch8 : VolumeComponent { public FloatParameter Speed = new FloatParameter(1f); }
public class LimitlessGlitch9 : VolumeComponent { }
public class LimitlessGlitch10 : VolumeComponent { public FloatParameter width = new FloatParameter(1f); }
public class LimitlessGlitch11 : VolumeComponent { }
public class LimitlessGlitch12 : VolumeComponent { }
public class LimitlessGlitch13 : VolumeComponent { }
public class LimitlessGlitch14 : VolumeComponent { }
public class LimitlessGlitch16 : VolumeComponent { }
public class LimitlessGlitch17 : VolumeComponent { }
public class LimitlessGlitch18 : VolumeComponent { }
public class LimitlessGlitch20 : VolumeComponent { }
public class Limitless_Glitch21 : VolumeComponent { }
