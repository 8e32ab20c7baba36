// Сцена, которую в Unity собирает редактор: объекты, компоненты и поля скриптов, заполненные как в сцене.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds by hand the scene that the editor would build. Every object is kept by name in one
/// dictionary, so a name used by the layout, by a script field or by a prefab always resolves to
/// the same GameObject. The constructor ends with Engine.Load, so Awake and Start run only after
/// every field has been filled.
/// </summary>
public class Scene
{
    // Экран и то, что на нём лежит: тексты показываются, пока их экран активен.
    static readonly string[] layout =
    {
        "CanvasMenu OnlineText Chat",
        "CanvasControl ScoreText BonusText",
        "TimeText TimePanel FPSText",
        "CanvasGameOver EndScoreText RecordText",
        "CanvasStat StatRecord StatGame StatVsegoScore StatTime StatHelpProject NoShowReklama",
        "CanvasSettings FPSButtonShow MouseSpeedShow FloatingCameraText Muzika MouseSpeed",
        "CanvasErorr ErorrText",
        "CanvasVhod ConsolVhod Login Password",
        "CanvasReg ConsolReg RegFullName RegLogin RegPassword",
        "CanvasOnlineStat OnlineTextTop OnlineTextMyStat TopScore OnlineChat Message",
    };

    public readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// Maps each text object to the screen named first in its layout row. Show prints a text only
    /// while that screen is active; objects with no entry here are always printed.
    /// </summary>
    readonly Dictionary<GameObject, GameObject> screenOf = new Dictionary<GameObject, GameObject>();
    public readonly Game game;
    public readonly NetWorkGame net;
    public readonly GameObject cube;
    /// <summary>
    /// When false, Wait runs its frames back to back without sleeping; the tests turn it off.
    /// </summary>
    public bool realTime = true;

    public Scene(string serverUrl)
    {
        // With no URL the scripts see NotReachable, so the scene stays offline.
        Application.internetReachability = serverUrl == null ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        // Behaviours are visited in creation order, so the UpDate script gets Awake and Start
        // before Game and NetWorkGame.
        new GameObject("UpDate").AddComponent<UpDate>();
        cube = Add("maincube");
        cube.transform.position = new Vector3(-22, 3, 0);
        game = cube.AddComponent<Game>();
        game.speed = 0; // до начала игры куб стоит
        cube.AddComponent<Rigidbody2D>();
        cube.AddComponent<Collider2D>();
        Add("maincamera").AddComponent<Camera>().transform.position = new Vector3(-20, 5, -10);
        Prefab("block", "GroundCube");
        Prefab("bonusx2", "bonusx2");
        net = Add("NetWorkGame").AddComponent<NetWorkGame>();
        // Without a URL, signalRUrl keeps whatever value NetWorkGame gives it.
        if (serverUrl != null) net.signalRUrl = serverUrl;
        // In each row the first word is the screen and the rest are its items. For example,
        // "TimeText TimePanel FPSText" puts TimePanel and FPSText under TimeText. Add returns an
        // existing object, so a repeated name is shared.
        foreach (var names in layout.Select(l => l.Split(' ')))
            foreach (var name in names.Skip(1)) screenOf[Add(name)] = Add(names[0]);
        // Fill runs after the layout, so script fields reuse the layout objects. A field whose
        // name is not in the layout gets a new object, such as a Canvas screen that only a script
        // names.
        Fill(game);
        Fill(net);
        // Only CanvasMenu starts visible among the screens. This also applies to Canvas objects
        // that Fill created, because IsScreen goes by the name prefix.
        foreach (var (name, o) in objects) o.SetActive(name == "CanvasMenu" || !IsScreen(name));
        Engine.Load();
    }

    /// <summary>
    /// TimeText counts as a screen: it starts hidden and hides TimePanel and FPSText along with it.
    /// </summary>
    static bool IsScreen(string name) => name.StartsWith("Canvas") || name == "TimeText";

    // Префабы лежат вне сцены: их копии делает Instantiate.
    void Prefab(string name, string tag) => (objects[name] = Engine.Prefab(name, tag)).AddComponent<Collider2D>();

    /// <summary>
    /// Get or create by name, so calling it twice with one name gives one object.
    /// </summary>
    GameObject Add(string name) => objects.TryGetValue(name, out var o) ? o : objects[name] = new GameObject(name);

    // Поля обоих скриптов, что называют один экран, получают один объект.
    void Fill(MonoBehaviour script)
    {
        // Only public fields are filled. A GameObject field gets the object with the field's name,
        // except Canvasmenu, which goes to CanvasMenu. A Component field gets that object's
        // component of the field's type, which is added if it is missing.
        foreach (var field in script.GetType().GetFields())
        {
            if (field.FieldType == typeof(GameObject))
                field.SetValue(script, Add(field.Name == "Canvasmenu" ? "CanvasMenu" : field.Name));
            else if (typeof(Component).IsAssignableFrom(field.FieldType))
                field.SetValue(script, Add(field.Name).GetComponent(field.FieldType) ?? Add(field.Name).AddComponent(field.FieldType));
        }
    }

    public void Do(string line)
    {
        // Splits into at most three parts, so the value after "set <name>" may contain spaces.
        var words = line.Trim().Split(' ', 3);
        // A word is a command if game or net itself declares a public parameterless method of that
        // name. Inherited methods such as StartCoroutine do not count, and game is checked first.
        var script = new MonoBehaviour[] { game, net }.FirstOrDefault(s => s.GetType().GetMethod(words[0], Type.EmptyTypes)?.DeclaringType == s.GetType());
        if (script != null) Engine.Send(script, words[0]);
        else if (words[0] == "fire") { Input.Press("Fire1"); Wait(1 / 60f); }
        else if (words[0] == "set" && words.Length > 1) Set(words[1], words.Length > 2 ? words[2] : string.Empty);
        else if (words[0] == "hit" && words.Length > 1) Hit(words[1]);
        else if (words[0] == "wait" && words.Length > 1) Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
        else if (words[0] != string.Empty) Console.WriteLine("Нет такой команды: " + line);
    }

    /// <summary>
    /// Expects the named object to exist and to carry a Slider or an InputField. A slider value is
    /// parsed with invariant culture.
    /// </summary>
    void Set(string field, string text)
    {
        var o = objects[field];
        if (o.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(text, CultureInfo.InvariantCulture);
        else o.GetComponent<InputField>().text = text;
    }

    // Куб касается ближайшего живого объекта с этим тегом.
    void Hit(string tag)
    {
        // Nearest means by x distance only. Prefabs are never found, because Engine.Prefab takes
        // them out of the live list.
        var target = GameObject.FindGameObjectsWithTag(tag).OrderBy(o => Math.Abs(o.transform.position.x - cube.transform.position.x)).FirstOrDefault();
        if (target == null) Console.WriteLine("Нет объекта с тегом " + tag);
        else Engine.Contact(cube, target.GetComponent<Collider2D>());
    }

    // Кадры по 60 в секунду, в реальном времени.
    public void Wait(float seconds)
    {
        var start = DateTime.Now;
        // The frame count is seconds × 60, rounded: 0.1 s gives 6 frames and 1/60 s gives 1. Each
        // frame sleeps until start + frame/60, so lateness does not add up; once behind, it does
        // not sleep.
        for (var frame = 1; frame <= Math.Round(seconds * 60); frame++)
        {
            Engine.Frame(1 / 60f);
            var due = start.AddSeconds(frame / 60.0) - DateTime.Now;
            if (realTime && due > TimeSpan.Zero) Thread.Sleep(due);
        }
    }

    public string Show()
    {
        // First lists the screens that are active, then the visible non-empty texts, then the
        // cube's state.
        var text = new StringBuilder("Экраны: " + string.Join(", ", objects.Where(p => p.Value.activeSelf && IsScreen(p.Key)).Select(p => p.Key)) + Environment.NewLine);
        foreach (var (name, o) in objects)
            if (o.GetComponent<Text>() is Text t && t.text != string.Empty && (!screenOf.TryGetValue(o, out var screen) || screen.activeSelf))
                text.AppendLine(name + ": " + t.text);
        return text.AppendLine($"Куб: {cube.transform.position}, скорость {cube.GetComponent<Rigidbody2D>().velocity}").ToString();
    }
}
