/*
 * Reads the scene, the camera and each glass's alcohol value out of the game's memory through one
 * UnrealMemory, reads the game's window mode, and writes a new alcohol value into a glass that
 * is still the one that was read.
 */
namespace EvdaVo.GlassHelper.Core;

public sealed class GameReader
{
    private const string CameraManagerClass = "PlayerCameraManager";
    private const string UserSettingsClass = "GameUserSettings";
    private const string GlassClass = "BCS_Glass";
    private const string CameraCacheField = "CameraCachePrivate";
    private const string ViewField = "POV";
    private const string LocationField = "Location";
    private const string RotationField = "Rotation";
    private const string FieldOfViewField = "FOV";
    private const string AspectRatioField = "AspectRatio";
    private const string ConstrainAspectRatioField = "bConstrainAspectRatio";
    private const string FullscreenModeField = "FullscreenMode";
    private const string RootComponentField = "RootComponent";
    private const string RelativeLocationField = "RelativeLocation";
    private const string AlcoholField = "Alcohol";

    private readonly IGlassMemoryWriter memory;
    private readonly UnrealMemory unreal;

    internal GameReader(IGlassMemoryWriter memory, EngineGlobals globals)
    {
        this.memory = memory;
        unreal = new UnrealMemory(memory, globals);
    }

    /// <summary>
    /// Any failure in the chain of lookups below throws, and the form's timer turns the exception
    /// message into a status line.
    /// </summary>
    public GameReadResult Read(int width, int height, CancellationToken token)
    {
        var managers = unreal.FindInstances(CameraManagerClass, token);
        if (managers.Count == 0)
            return new GameReadResult(new GameSnapshot("", width, height, []), "Waiting for the game's camera manager...");
        // Only the first camera manager found is used, and the camera is read along the path
        // manager, CameraCachePrivate, POV.
        ulong manager = managers[0];
        var view = unreal.Struct(unreal.Struct(unreal.Value(manager), CameraCacheField), ViewField);
        var camera = new CameraView(unreal.Vector(unreal.Struct(view, LocationField)), unreal.Rotator(unreal.Struct(view, RotationField)),
            unreal.Number(view, FieldOfViewField), unreal.Number(view, AspectRatioField), unreal.Boolean(view, ConstrainAspectRatioField));
        // The camera manager's outer is its level, whose outer is the world named after the scene.
        string scene = unreal.ObjectName(unreal.Outer(unreal.Outer(manager)));
        var glasses = new List<GlassValue>();
        foreach (ulong glass in unreal.FindInstances(GlassClass, token))
        {
            var value = unreal.Value(glass);
            var root = unreal.Value(unreal.Object(value, RootComponentField));
            // The form multiplies X and Y by the snapshot's width and height, so the point is a
            // fraction of the client area. A null point drops the glass from the snapshot and the
            // overlay.
            var point = Projection.ToScreen(unreal.Vector(unreal.Struct(root, RelativeLocationField)), camera, width, height);
            if (point is null) continue;
            string id = unreal.ObjectId(glass);
            // Apply writes a float, so only a FloatProperty field gets a token. Without one the
            // label still shows the value, but Glass_Click ignores clicks on it.
            var editToken = unreal.Field(value.Type, AlcoholField).Kind == "FloatProperty" ? new GlassEditToken(glass, id, unreal.Address(value, AlcoholField)) : null;
            // Math.Round rounds halves to even, so 2.5 shows as 2 and 3.5 as 4.
            glasses.Add(new GlassValue(id, point.Value.X, point.Value.Y, (int)Math.Round(unreal.Number(value, AlcoholField)), editToken));
        }
        // For example, one glass gives "1 glass in Map", and three give "3 glasses in Map".
        return new GameReadResult(new GameSnapshot(scene, width, height, glasses.ToArray()),
            $"{glasses.Count} {(glasses.Count == 1 ? "glass" : "glasses")} in {scene}.");
    }

    public GameWindowMode? ReadWindowMode()
    {
        var settings = unreal.FindInstances(UserSettingsClass, CancellationToken.None);
        // No settings object gives null. Otherwise the number is cut to an int before the enum
        // cast, so 1.0 becomes 1.
        return settings.Count == 0 ? null : (GameWindowMode)(int)unreal.Number(unreal.Value(settings[0]), FullscreenModeField);
    }

    public GlassEditResult Apply(GlassEditToken token, int alcohol, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The address alone could now hold another object, so the id taken at read time must still
        // match.
        if (!unreal.IsValid(token.Glass) || unreal.ObjectId(token.Glass) != token.Id)
            throw new InvalidDataException("This glass is gone or has changed. Close this editor and click the glass's current label.");
        // The int converts to a float, and it is written at the address captured in Read without
        // reading the field's type again.
        memory.WriteFloat(token.Alcohol, alcohol);
        return new GlassEditResult(token.Id, alcohol);
    }
}
