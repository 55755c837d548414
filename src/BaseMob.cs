using UnityEngine;

/// <summary>
/// A spawned creature: it walks toward the player and hurts them on touching; it loses health when
/// hit and, at none, drops its loot and tells its manager it is gone.
/// </summary>
public class BaseMob : MonoBehaviour
{
    public int height;
    public SpriteRenderer[] bodyRenderers;
    public bool isDead;

    [SerializeField] private float health = 5f;
    [SerializeField] private float knockbackForce = 500f;
    [SerializeField] private float knockbackTime = 0.5f;
    [SerializeField] private float speed = 2f;
    [SerializeField] private float damage = 1f;
    [SerializeField] private MobDropBase mobDrops;

    private int id;
    private MobManager manager;
    private GameObject player;
    private float knockbackEndTime;

    public void Init(GameObject player, int id, MobManager manager, bool isDay)
    {
        this.player = player;
        this.id = id;
        this.manager = manager;
    }

    // After a hit the push carries the mob away for knockbackTime before it walks again.
    private void FixedUpdate()
    {
        if (Time.time < knockbackEndTime)
        {
            return;
        }
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        body.velocity = new Vector2(player.transform.position.x > transform.position.x ? speed : -speed, body.velocity.y);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            collision.GetComponent<Player>().TakeDamage(damage, transform.position);
        }
    }

    public void TakeDamage(float damage, Vector3 sourcePos, bool knockback)
    {
        health -= damage;
        if (knockback)
        {
            Vector2 direction = (transform.position - sourcePos).normalized;
            GetComponent<Rigidbody2D>().AddForce(new Vector2(direction.x, .2f) * knockbackForce);
            knockbackEndTime = Time.time + knockbackTime;
        }
        if (health <= 0)
        {
            isDead = true;
            ItemBase drop = RandomObjectSelector.instance.GetRandomItemFromDropChances(mobDrops.dropChanceItems, 0);
            if (drop != null && drop.itemID != -1)
            {
                WorldManager.instance.SpawnDropObject(drop, -1, 1, transform.position);
            }
            CleanUp();
        }
    }

    public void CleanUp()
    {
        manager.MobDestroyed(id);
        Destroy(gameObject);
    }
}
