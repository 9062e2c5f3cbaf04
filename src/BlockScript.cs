/*
 * Drives one number block that falls and merges. It moves down toward y = -3.25 until a linecast
 * to BoxCheck meets the Solid layer. It then moves to layer 8 and registers with GameManager at
 * grid coordinates of twice its position. A resting layer-8 block checks every third of a second
 * whether the block below has the same type. If it does, this block leaves its cell and slides
 * onto that block in FixedUpdate. When it arrives or a second passes, it takes the next type,
 * scores, destroys the lower block and checks again. The type indexes both sprite arrays and sets
 * BlockValue to 2^(type+1). A block can also burst into fragments that are pushed outward and
 * removed after half a second.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]

public class BlockScript : MonoBehaviour
{
    // Block positions
    public Vector3 Destination;
    public int X;
    public int Y;
    // Block fall variables
    [HideInInspector]public bool IsFalling = true;
    /// <summary>
    /// Each physics step moves the block fallSpeed/dampen units: 1/65 ≈ 0.015 normally, 7/65 ≈
    /// 0.108 after DropFast.
    /// </summary>
    private float fallSpeed = 1;
    private float dampen = 65;

    // Block sprites
    public Sprite[] Blocks;
    public Sprite[] DarkBlocks;
    public Transform BoxCheck;

    // Block combination variables
    [HideInInspector]public bool IsCombining = false;
    /// <summary>
    /// Set only when a combination starts; it is the lower partner this block slides onto.
    /// </summary>
    [HideInInspector]public BlockScript BottomBlock = null;
    public int BlockType = 0;
    [HideInInspector]public float BlockValue;

    /// <summary>
    /// Counted down in Update; while it is positive, CanCombine rejects this block as a partner.
    /// </summary>
    [HideInInspector]public float CombinationDelay = 0f;
    private float combineTime = 0f;
    /// <summary>
    /// Builds up in FixedUpdate while the block rests, so CheckCombination runs about once every
    /// 0.333 s.
    /// </summary>
    private float combineDelay;

    [HideInInspector]private BoxCollider2D boxCollider;
    private SpriteRenderer spriteRenderer;
    private Rigidbody2D rb;
    private Explodable explodable;
    /// <summary>
    /// StartFalling sets this to 0.1 s, and the landing check cannot stop the block until it runs
    /// out.
    /// </summary>
    private float stopDelay = 0f;

    void Awake() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        boxCollider = GetComponent<BoxCollider2D> ();
        explodable = GetComponent<Explodable> ();
        // Generate a random block type when spawned
        SetBlockType (Random.Range (0, 3));
    }

    void Update() {
        // Reapplies the type whenever the sprite differs from the current mode's sprite, which
        // follows a dark mode toggle and resyncs sprite and value after BlockType is assigned directly.
        if (spriteRenderer.sprite != (DarkModeController.DarkMode ? DarkBlocks[BlockType] : Blocks[BlockType]))
            SetBlockType(BlockType);
        // The collider is switched back on once no combination is running.
        if (!IsCombining && !boxCollider.enabled)
            SetBoxCollider(true);

        if (CombinationDelay > 0)
            CombinationDelay -= Time.deltaTime;

        if (stopDelay > 0)
            stopDelay -= Time.deltaTime;
    }

    void FixedUpdate() {
        if (IsCombining && BottomBlock != null) {
            combineTime += Time.deltaTime;
            // Animation time expired, remove the block and go back to freezing
            if (combineTime >= 1f || transform.position.y <= BottomBlock.transform.position.y + 0.1f) {
                OnAnimationStop();
            } else {
                // Still in animation, move block to block below
                transform.position = Vector2.MoveTowards(transform.position,
                    BottomBlock.transform.position,
                    2.5f * Time.fixedDeltaTime);
            }
        } else if (IsFalling) {
            // Only speeds above 5, such as DropFast's 7, keep rising by 0.05 each step; the speeds
            // of 1 and 2 stay constant.
            if (fallSpeed > 5)
                fallSpeed += 0.05f;
            Vector2 movePos = new Vector3 (transform.position.x, -3.25f);
            transform.position = Vector2.MoveTowards(transform.position, movePos, fallSpeed/dampen);
            bool below = Physics2D.Linecast(transform.position, BoxCheck.position, LayerMask.GetMask("Solid"));
            // The block lands once the line to BoxCheck hits a Solid collider and stopDelay has
            // run out.
            if (below && stopDelay <= 0) {
                StopFalling();
            }
        } else if (this.gameObject.layer == 8) {
            // check combination : not while player is in control
            combineDelay += Time.deltaTime;
            if (combineDelay >= 0.333f) {
                CheckCombination();
                combineDelay = 0f;
            }
        }
    }

    public BlockScript getBlockBelow() {
        // The layer is 0 during the cast and back to what it was afterwards, so a falling block stays
        // off the solid layer.
        int layer = gameObject.layer;
        gameObject.layer = 0;
        RaycastHit2D below = Physics2D.Linecast(transform.position, BoxCheck.position, LayerMask.GetMask("Solid"));
        gameObject.layer = layer;
        if (below.collider != null) {
            // This is also null when the hit collider has no BlockScript.
            return below.collider.GetComponent<BlockScript>();
        }
        return null;
    }

    public void StartFalling() {
        StartFalling(false);
    }

    public void StartFalling(bool fast) {
        IsFalling = true;
        gameObject.layer = 0;
        // A fast start moves the block 2/65 units per step instead of 1/65.
        fallSpeed = fast ? 2 : 1;
        stopDelay = 0.1f;
    }

    public void StopFalling(bool insert) {
        IsFalling = false;
        fallSpeed = 1f;
        if (insert) {
            gameObject.layer = 8;
            Vector3 position = transform.position;
            // World positions become grid cells by doubling and rounding up: (1.3, -0.9) gives (3,
            // -1).
            int newX = Mathf.CeilToInt(position.x * 2f);
            int newY = Mathf.CeilToInt(position.y * 2f);
            GameManager.Instance.InsertSolidBlock(this, newX, newY);
        }
    }

    public void StopFalling() {
        StopFalling(true);
    }

    public void DropFast() {
        fallSpeed = 7f;
    }

    public void SetBlockType(int num) {
        Sprite blockSprite = DarkModeController.DarkMode ? DarkBlocks[num] : Blocks[num];
        BlockType = num;
        spriteRenderer.sprite = blockSprite;
        // For example, type 0 is worth 2 and type 2 is worth 8.
        BlockValue = Mathf.Pow(2f, num + 1);
    }

    /// <summary>
    /// Only the last type is excluded, because merging produces BlockType + 1, which must still
    /// index the sprite arrays.
    /// </summary>
    public bool CanCombine() {
        return !IsCombining
            && BlockType + 1 < Blocks.Length
            && !IsFalling
            && CombinationDelay <= 0;
    }

    public bool CheckCombination() {
        BlockScript bottomBlock = getBlockBelow();
        // With nothing below it, off row 0 and not falling, the block is handed to the board to
        // fall, and no merge happens.
        if (bottomBlock == null && Y != 0 && !IsFalling) {
            GameManager.Instance.Board.MakeBlockFall(X, Y);
            return false;
        } else if (bottomBlock != null && bottomBlock.CanCombine()) {
            // Can combine
            if (bottomBlock.BlockType == BlockType) {
                if (Y-3 >= 0 && GameManager.Instance.Board.GetBlock(X, Y-3) != null && GameManager.Instance.Board.GetBlock (X, Y - 3).IsCombining) {
                    // Will collide with a block we are already combining
                    return false;
                }
                // This block leaves its grid cell, and the lower block goes into the board's
                // FallingBlocks list.
                GameManager.Instance.Board.SetBlock(null, X, Y);
                GameManager.Instance.Board.FallingBlocks.Add(bottomBlock);
                BottomBlock = bottomBlock;

                // Start the combination
                IsCombining = BottomBlock.IsCombining = true;
                // The lower block is drawn in front of the block sliding onto it.
                BottomBlock.spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 1;
                BottomBlock.SetBoxCollider(true);

                // Drop blocks above
                GameManager.Instance.ReleaseBlocksAbovePosition(X, Y, true);
                // The release of blocks above is repeated 0.05 s later through ReleaseAbove, which
                // Invoke calls by name.
                Invoke("ReleaseAbove", 0.05f);
                return true;
            }
        }

        return false;
    }

    private void ReleaseAbove() {
        GameManager.Instance.ReleaseBlocksAbovePosition(X, Y, true);
    }

    public void OnAnimationStop() {
        // The merged block cannot serve as a partner for 0.05 s.
        CombinationDelay = 0.05f;
        combineTime = 0f;

        // Stop animation after animation ends
        IsCombining = false;
        BottomBlock.IsCombining = false;
        // Each merge doubles the value: two type-1 blocks worth 4 become type 2 worth 8. The
        // leaderboard and score then use 8.
        SetBlockType(BlockType + 1);

        //check if is in a leaderboard
        if(LeaderboardScript.Instance != null) {
            LeaderboardScript.Instance.CombineBlock((int) BlockValue);
        }
        // The merged block snaps onto the spot of the block it absorbs.
        transform.position = BottomBlock.transform.position;

        // Update score
        ScoreManager.AddToScore((int) BlockValue, transform);

        // Destroy the block below
        GameManager.Instance.Board.DestroyBlock(BottomBlock);
        // Check if our new block should combine again
        if (Y - 2 > 0 && GameManager.Instance.Board.GetBlock(X, Y - 2) == null) {
            StartFalling ();
        } else {
            GameManager.Instance.Board.SetBlock(this, X, Y - 1);
        }

        // It checks again at once, so equal blocks can merge in a chain.
        CheckCombination ();
    }

    public void ExplodeBlock() {
        // The exploding block moves to layer 9.
        this.gameObject.layer = 9;
        explodable.explode();
        foreach (GameObject go in explodable.fragments)
            AddExplosionForce(go.GetComponent<Rigidbody2D>(), 150f, transform.position, 2f);
        // The fragments and the block itself are destroyed half a second later.
        Invoke("RemoveFragments", 0.5f);
    }

    private void RemoveFragments() {
        explodable.deleteFragments();
        Destroy(this.gameObject);
    }

    public void SetBoxCollider(bool enabled) {
        boxCollider.enabled = enabled;
    }
    
    // http://wiki.unity3d.com/index.php/Explosin_Force
    private void AddExplosionForce(Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius, float upliftModifier = 0)
    {
        Vector3 dir = (body.transform.position - explosionPosition); // get distance and direction from explosion
        // With radius 2, a fragment 0.5 units away gets 1 - 0.25 = 0.75, so the push is 150 × 0.75
        // = 112.5.
        float wearoff = 1 - (dir.magnitude / explosionRadius); // create wear-off effect for explosion
        Vector3 baseForce = dir.normalized * explosionForce * wearoff; // apply wear-off and explosionForce to explosion
        baseForce.z = 0;
        
        body.AddForce(baseForce);
        // The call in ExplodeBlock leaves upliftModifier at 0, so only the outward force applies
        // there.
        if (upliftModifier != 0) {
            float upliftWearoff = 1 - upliftModifier / explosionRadius;
            Vector3 upliftForce = Vector2.up * explosionForce * upliftWearoff;
            upliftForce.z = 0;

            body.AddForce(upliftForce);
        }
        
    }
}
