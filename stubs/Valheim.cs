// Stand-in for Valheim, the host game: the members the mod names, with just enough world for its jobs.
// Methods that the mod patches are NoInlining so that Harmony's patches take.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The network: each client has an id, and code runs as the client whose id is LocalId.</summary>
public static class ZNet
{
    public static long LocalId = 1;
}

public struct ZDOID
{
    public long m_userID;
    public uint m_id;

    public override string ToString() => m_userID + ":" + m_id;
}

public class ZDO
{
    private static uint s_nextId;
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
    private long _owner;

    public ZDOID m_uid;

    public ZDO(long owner)
    {
        _owner = owner;
        m_uid = new ZDOID { m_userID = owner, m_id = ++s_nextId };
    }

    public long GetOwner() => _owner;

    public void SetOwner(long owner) => _owner = owner;

    public string GetString(string name, string defaultValue = "") => _values.TryGetValue(name, out object value) ? (string)value : defaultValue;

    public int GetInt(string name, int defaultValue = 0) => _values.TryGetValue(name, out object value) ? (int)value : defaultValue;

    public void Set(string name, string value) => _values[name] = value;

    public void Set(string name, int value, bool okForNotOwner = false) => _values[name] = value;
}

public static class ZDOVars
{
    public static readonly string s_follow = "follow";
}

public class ZNetView : MonoBehaviour
{
    private readonly Dictionary<string, Delegate> _rpcs = new Dictionary<string, Delegate>();
    private ZDO _zdo;

    private void Awake() => _zdo = new ZDO(ZNet.LocalId);

    private void OnDestroy() => _zdo = null;

    public bool IsValid() => _zdo != null;

    public bool IsOwner() => _zdo.GetOwner() == ZNet.LocalId;

    public ZDO GetZDO() => _zdo;

    public void ClaimOwnership() => _zdo.SetOwner(ZNet.LocalId);

    public void Register<T>(string name, Action<long, T> handler) => _rpcs[name] = handler;

    public void Register<T, U>(string name, Action<long, T, U> handler) => _rpcs[name] = handler;

    public void Register<T, U, V>(string name, Action<long, T, U, V> handler) => _rpcs[name] = handler;

    /// <summary>Runs the handler on the client that owns the object, with the sender's id.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        long sender = ZNet.LocalId;
        ZNet.LocalId = _zdo.GetOwner();
        try
        {
            // Runs the handler at once on this call stack; in the game the call is routed over the
            // network to the owner's client.
            _rpcs[method].DynamicInvoke(new object[] { sender }.Concat(parameters).ToArray());
        }
        finally
        {
            ZNet.LocalId = sender;
        }
    }
}

public class ZNetScene
{
    public static ZNetScene instance = new ZNetScene();

    /// <summary>
    /// Searches only characters, whereas the game looks the id up among every networked instance.
    /// </summary>
    public GameObject FindInstance(ZDOID id) => Character.GetAllCharacters().FirstOrDefault(c => c.GetZDOID().Equals(id))?.gameObject;
}

public class MessageHud
{
    public enum MessageType
    {
        Center = 2
    }
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    protected ZNetView m_nview;
    public bool m_tamed;
    public bool m_swimming;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_characters.Add(this);
    }

    protected virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;

    public BaseAI GetBaseAI() => GetComponent<BaseAI>();

    public virtual bool IsPlayer() => false;

    /// <summary>
    /// Fixed values: the game works these out from the character's health, ground contact and
    /// attachment.
    /// </summary>
    public bool IsDead() => false;

    public bool IsTamed() => m_tamed;

    // The game keeps its interiors far above the world.
    public bool InInterior() => transform.position.y > 3000f;

    public bool IsSwimming() => m_swimming;

    public bool IsOnGround() => true;

    public bool IsAttached() => false;

    public virtual void Message(MessageHud.MessageType type, string msg)
    {
    }
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    private const float WalkSpeed = 6f;
    private const float TeleportSeconds = 2f;

    private static readonly List<Player> s_players = new List<Player>();

    public static Player m_localPlayer;
    public Vector3? m_walkTarget;
    private Vector3? m_teleportTarget;
    private float m_teleportStart;

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        m_localPlayer = m_localPlayer == this ? null : m_localPlayer;
    }

    public static List<Player> GetAllPlayers() => s_players;

    /// <summary>
    /// Returns the object's name, whereas the game's player name comes from the player's profile.
    /// </summary>
    public string GetPlayerName() => name;

    public override bool IsPlayer() => true;

    public bool IsTeleporting() => m_teleportTarget != null;

    /// <summary>
    /// Always false and always true respectively, whereas the game tracks ship attachment and input
    /// focus.
    /// </summary>
    public bool IsAttachedToShip() => false;

    private bool TakeInput() => true;

    /// <summary>
    /// Printed to the console, whereas the game shows the message on the HUD.
    /// </summary>
    public override void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[{name} sees] {msg}");

    /// <summary>
    /// Takes only a position and completes after a fixed two seconds; the game's TeleportTo also
    /// takes a rotation and a distant-teleport flag, and waits for the target area to load.
    /// </summary>
    public bool TeleportTo(Vector3 pos)
    {
        if (IsTeleporting())
        {
            return false;
        }

        m_teleportTarget = pos;
        m_teleportStart = Time.time;

        return true;
    }

    private void Update()
    {
        if (IsTeleporting() && Time.time - m_teleportStart >= TeleportSeconds)
        {
            transform.position = m_teleportTarget.Value;
            m_teleportTarget = null;
            m_walkTarget = null;
        }
        else if (!IsTeleporting() && m_walkTarget != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, m_walkTarget.Value, WalkSpeed * Time.deltaTime);
            m_walkTarget = transform.position.Equals(m_walkTarget.Value) ? null : m_walkTarget;
        }
    }
}

public class BaseAI : MonoBehaviour
{
    private const float ViewRange = 20f;
    private const float IdleRange = 4f;

    protected ZNetView m_nview;
    protected Tameable m_tamable;
    protected Character m_character;
    protected Character m_targetCreature;
    private Vector3? m_patrolPoint;
    public bool m_stuck;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_tamable = GetComponent<Tameable>();
        m_character = GetComponent<Character>();
    }

    public Character GetTargetCreature() => m_targetCreature;

    /// <summary>
    /// Does nothing here, whereas the game stops the character's movement.
    /// </summary>
    public void StopMoving()
    {
    }

    public void SetPatrolPoint() => m_patrolPoint = transform.position;

    public void ResetPatrolPoint() => m_patrolPoint = null;

    protected bool GetPatrolPoint(out Vector3 point)
    {
        point = m_patrolPoint ?? transform.position;

        return m_patrolPoint != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected Character FindEnemy()
    {
        if (!m_character.IsTamed())
        {
            return null;
        }

        return Character.GetAllCharacters()
            .Where(c => !c.IsPlayer() && !c.IsTamed() && Vector3.Distance(c.transform.position, transform.position) < ViewRange)
            .OrderBy(c => Vector3.Distance(c.transform.position, transform.position))
            .FirstOrDefault();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void IdleMovement(float dt)
    {
        Vector3 point;
        if (GetPatrolPoint(out point))
        {
            float angle = Time.time * 0.5f;
            MoveTo(dt, point + new Vector3((float)Math.Cos(angle), 0f, (float)Math.Sin(angle)) * IdleRange, 0.5f, false);
        }
    }

    /// <summary>
    /// Sets the position directly, at 8 units/s when running and 2 when walking, and never moves
    /// while m_stuck is set; the game finds a path and steers the character instead.
    /// </summary>
    protected bool MoveTo(float dt, Vector3 point, float dist, bool run)
    {
        if (Utils.DistanceXZ(point, transform.position) <= dist)
        {
            StopMoving();

            return true;
        }

        transform.position = m_stuck ? transform.position : Vector3.MoveTowards(transform.position, point, (run ? 8f : 2f) * dt);

        return false;
    }
}

public class MonsterAI : BaseAI
{
    private GameObject m_follow;

    public GameObject GetFollowTarget() => m_follow;

    public void SetFollowTarget(GameObject go) => m_follow = go;

    private void Update()
    {
        float dt = Time.deltaTime;
        m_targetCreature = FindEnemy();
        if (m_targetCreature != null)
        {
            MoveTo(dt, m_targetCreature.transform.position, 2f, true);
        }
        else if (m_follow != null)
        {
            MoveTo(dt, m_follow.transform.position, 3f, Vector3.Distance(m_follow.transform.position, transform.position) > 5f);
        }
        else
        {
            IdleMovement(dt);
        }
    }
}

public class Tameable : MonoBehaviour
{
    private Character m_character;
    private MonsterAI m_monsterAI;
    private ZNetView m_nview;
    public bool m_commandable = true;
    public float m_unsummonDistance;
    public float m_unsummonOnOwnerLogoutSeconds;
    public ItemDrop m_saddleItem;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_monsterAI = GetComponent<MonsterAI>();
        m_nview = GetComponent<ZNetView>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
    }

    public bool IsTamed() => m_character.IsTamed();

    public bool HaveRider() => GetComponent<Sadle>()?.HaveValidUser() == true;

    public string GetHoverName() => name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || alt || !IsTamed() || !m_commandable)
        {
            return false;
        }

        bool follow = m_monsterAI.GetFollowTarget() == null;
        m_monsterAI.SetFollowTarget(follow ? user.gameObject : null);
        m_monsterAI.SetPatrolPoint();

        m_nview.GetZDO().Set(ZDOVars.s_follow, follow ? user.name : "");
        user.Message(MessageHud.MessageType.Center, name + (follow ? " follows you" : " stays"));

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (m_saddleItem == null || item.m_shared.m_name != m_saddleItem.m_itemData.m_shared.m_name)
        {
            return false;
        }

        user.Message(MessageHud.MessageType.Center, name + " is saddled");

        return true;
    }
}

public class Sadle : MonoBehaviour
{
    public Transform m_attachPoint;
    public float m_maxUseRange = 10f;
    private Humanoid m_user;

    private void Awake() => m_attachPoint = transform;

    public Tameable GetTameable() => GetComponent<Tameable>();

    public bool HaveValidUser() => m_user != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat || Vector3.Distance(character.transform.position, m_attachPoint.position) >= m_maxUseRange)
        {
            return false;
        }

        m_user = character;
        character.Message(MessageHud.MessageType.Center, "You ride " + name);

        return true;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name;
        }
    }
}

public class Ship : MonoBehaviour
{
    // No ships sail in this world.
    public static Ship GetLocalShip() => null;
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        int end = gameObject.name.IndexOfAny(new[] { '(', ' ' });

        return end < 0 ? gameObject.name : gameObject.name.Substring(0, end);
    }

    public static float DistanceXZ(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));
}

public class TeleportWorld : MonoBehaviour
{
    public Vector3 m_target;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Teleport(Player player) => player.TeleportTo(m_target);
}

/// <summary>What the game's scene and network do when a player joins or a creature spawns.</summary>
public static class World
{
    public static Player AddPlayer(string name, float x, float z)
    {
        long local = ZNet.LocalId;
        ZNet.LocalId = Player.GetAllPlayers().Count + 1;
        GameObject gameObject = Spawn(name, x, z);
        gameObject.AddComponent<ZNetView>();
        Player player = gameObject.AddComponent<Player>();
        gameObject.SetActive(true);
        if (Player.m_localPlayer == null)
        {
            Player.m_localPlayer = player;
        }
        else
        {
            ZNet.LocalId = local;
        }

        return player;
    }

    public static void PlayAs(Player player)
    {
        Player.m_localPlayer = player;
        ZNet.LocalId = player.GetComponent<ZNetView>().GetZDO().GetOwner();
    }

    public static Tameable AddCreature(string name, float x, float z, bool tamed)
    {
        GameObject gameObject = Spawn(name, x, z);
        gameObject.AddComponent<ZNetView>();
        gameObject.AddComponent<Humanoid>().m_tamed = tamed;
        gameObject.AddComponent<MonsterAI>().SetPatrolPoint();
        Animator animator = gameObject.AddComponent<Animator>();
        animator.parameters = new[] { new AnimatorControllerParameter { name = "forward_speed", type = AnimatorControllerParameterType.Float }, new AnimatorControllerParameter { name = "attack", type = AnimatorControllerParameterType.Trigger } };
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Walk" }, new AnimationClip { name = "Idle" } } };
        Tameable tame = gameObject.AddComponent<Tameable>();
        tame.m_saddleItem = new GameObject("SaddleItem").AddComponent<ItemDrop>();
        tame.m_saddleItem.m_itemData.m_shared.m_name = "$item_saddle";
        gameObject.AddComponent<Sadle>();
        gameObject.SetActive(true);

        return tame;
    }

    public static void EnterPortal(Player player, Vector3 target, bool potalMap)
    {
        if (potalMap)
        {
            PortalMap.PortalTeleporter.TryTeleport(player, target);

            return;
        }

        TeleportWorld portal = new GameObject("Portal").AddComponent<TeleportWorld>();
        portal.transform.position = player.transform.position;
        portal.m_target = target;
        portal.Teleport(player);
    }

    private static GameObject Spawn(string name, float x, float z)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        gameObject.transform.position = new Vector3(x, 0f, z);

        return gameObject;
    }
}
