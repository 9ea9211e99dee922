/*
 * Picks an NPC ship's sprite on clients from the heading on its TGO child and from its health.
 * Each frame Update decides low health from NpcController or AdmiralController, shows or hides the
 * low-health effect object, snaps the heading to one of four diagonals and shows the matching
 * sprite. Indexes 0 to 3 are the facings and 4 to 7 their low-health variants. _lastIndex records
 * the sprite in use and is shared with NpcController, which shifts it by 4 when Hp crosses a third
 * of full health; SailControl reconciles it once on request.
 */
using System.Collections;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class NpcMovementController2 : NetworkBehaviour
{
    #region Variable

    public NpcMovementController NpcMovementController;
    public NpcData NpcData;
    /// <summary>
    /// The same array object as NpcData.NpcSpriteList, assigned in Awake.
    /// </summary>
    public Sprite[] SpriteList;
    /// <summary>
    /// Index of the sprite on show; the starting 5 is the low-health variant of facing 1.
    /// </summary>
    public int _lastIndex = 5;
    public SpriteRenderer _spriteRenderer;
    public Vector3 _targetPos;
    /// <summary>
    /// Candidate headings in degrees; their order settles ties.
    /// </summary>
    readonly float[] targetAngles = { 45, 135, 225, 315 };
    GameObject _parent;
    GameObject _TGO;
    public float rotation_z;
    private float _last_degree;
    private int index = 0;
    private int index2 = 0;
    public NpcController NpcController;
    public AdmiralController AdmiralController;
    public bool _isAdmiral;

    public GameObject BLLowHPPrefab;
    private bool lowhp;

    #endregion Variable
    private void Awake()
    {
        SpriteList = NpcData.NpcSpriteList;
    }

    public void SailControl()
    {
        StartCoroutine(SailControlIENUM());
    }
    
    private IEnumerator SailControlIENUM()
    {
        // Waits frame by frame until all eight sprites exist, since indexes up to 7 are used
        // below.
        while (SpriteList.Length<8)
        {
            yield return null;
        }
        // Above a third of full health a low-health index moves down by 4, and otherwise a normal
        // index moves up by 4; a stored 555 becomes facing 1 in its normal or low form.
        if (NpcController.Hp > NpcController.FullHp / 3)
        {
            if (_lastIndex == 555)
            {
                _spriteRenderer.sprite = SpriteList[1];
                _lastIndex = 1;

            }
            else if (_lastIndex > 3)
            {
                _spriteRenderer.sprite = SpriteList[_lastIndex - 4];
                _lastIndex -= 4;
            }
        }
        else
        {
            if (_lastIndex == 555)
            {
                _spriteRenderer.sprite = SpriteList[5];
                _lastIndex = 5;

            }
            else if (_lastIndex < 4)
            {
                _spriteRenderer.sprite = SpriteList[_lastIndex + 4];
                _lastIndex += 4;
            }
        }
    }
    
    void Start()
    {
        if (!isClient)
        {
            // Disabling the component on a server without a client stops Update there altogether.
            enabled = false;
            return;
        }
        _TGO = transform.GetChild(0).Find("TGO").gameObject;
        _parent = gameObject;
    }

    void Update()
    {
        if (!isClient)
        {
            return;
        }

        if (_isAdmiral)
        {
            // Admirals read health from AdmiralController with the same one-third threshold: with
            // FullHp 90, Hp below 30 counts as low.
            if (AdmiralController.Hp < AdmiralController.FullHp / 3)
            {
                lowhp = true;
            }
            else
            {
                lowhp = false;
            }
        }
        else
        {
            if (NpcController.Hp < NpcController.FullHp / 3)
            {
                lowhp = true;
            }
            else
            {
                lowhp = false;
            }
        }
        
        if (lowhp)
        {
            BLLowHPPrefab.SetActive(true);
        }
        else
        {
            BLLowHPPrefab.SetActive(false);
        }
        
        
        // eulerAngles.z lies in 0–360, so distances don't wrap: 100 snaps to 135 and 355 to 315,
        // and 90, equally far from 45 and 135, goes to 45 because OrderBy keeps array order on
        // ties.
        rotation_z = Mathf.Round(_TGO.transform.eulerAngles.z);
        rotation_z = targetAngles.OrderBy(angle => Mathf.Abs(angle - rotation_z)).First();

        // Fixed sprite per diagonal: 45 shows 2, 315 shows 3, 135 shows 1 and 225 shows 0, plus 4
        // when health is low; at 45 and 225 the low-health effect is also offset and turned by 110
        // degrees.
        if (rotation_z == 45 || rotation_z == 55)
        {
            index = 2;
            if (lowhp)
            {
                index += 4;
            }
            _spriteRenderer.sprite = SpriteList[index];
            _lastIndex = index;
            _last_degree = 45;
            BLLowHPPrefab.transform.localPosition = new Vector3(0.00124f, 0.00305f, 0);
            BLLowHPPrefab.transform.rotation = Quaternion.Euler(0f, 0f, 110);
        }
        else if (rotation_z == 315 || rotation_z == 305)
        {
            index = 3;
            if (lowhp)
            {
                index += 4;
            }
            _spriteRenderer.sprite = SpriteList[index];
            _lastIndex = index;
            _last_degree = 315;
            BLLowHPPrefab.transform.localPosition = new Vector3(0, 0, 0);
            BLLowHPPrefab.transform.rotation = Quaternion.Euler(0f, 0f, 0);
        }
        else if (rotation_z == 135 || rotation_z == 125)
        {
            index = 1;
            if (lowhp)
            {
                index += 4;
            }
            _spriteRenderer.sprite = SpriteList[index];
            _lastIndex = index;
            _last_degree = 135;
            BLLowHPPrefab.transform.localPosition = new Vector3(0,0,0);
            BLLowHPPrefab.transform.rotation = Quaternion.Euler(0f, 0f, 0);
        }
        else if (rotation_z == 225 || rotation_z == 235)
        {
            index = 0;
            if (lowhp)
            {
                index += 4;
            }
            _spriteRenderer.sprite = SpriteList[index];
            _lastIndex = index;
            _last_degree = 225;
            BLLowHPPrefab.transform.localPosition = new Vector3(0.00124f, 0.00305f, 0);
            BLLowHPPrefab.transform.rotation = Quaternion.Euler(0f, 0f, 110);
        }
        else if (rotation_z == 90)
        {
            if (_last_degree == 90)
            {
                return;
            }
            _last_degree = 90;
            index = 2;
            index2 = 1;
            if (lowhp)
            {
                index += 4;
                index2 += 4;
            }

            if (_lastIndex == 1)
            {
                StartCoroutine(Movement(90, index, index2));
            }
            else
            {
                StartCoroutine(Movement(90, index, index2));
            }
        }
        else if (rotation_z == 270)
        {
            if (_last_degree == 270)
            {
                return;
            }
            _last_degree = 270;
            index = 3;
            index2 = 0;
            if (lowhp)
            {
                index += 4;
                index2 += 4;
            }

            if (_lastIndex == 0)
            {
                StartCoroutine(Movement(270, index, index2));
            }
            else
            {
                StartCoroutine(Movement(270, index2, index));
            }
        }
        else if (rotation_z == 0)
        {
            if (_last_degree == 0)
            {
                return;
            }
            _last_degree = 0;
            index = 3;
            index2 = 2;
            if (lowhp)
            {
                index += 4;
                index2 += 4;
            }

            if (_lastIndex == 2)
            {
                StartCoroutine(Movement(0, index, index2));
            }
            else
            {
                StartCoroutine(Movement(0, index2, index));
            }
        }
        else if (rotation_z == 180)
        {
            if (_last_degree == 180)
            {
                return;
            }
            _last_degree = 180;
            index = 1;
            index2 = 0;
            if (lowhp)
            {
                index += 4;
                index2 += 4;
            }

            if (_lastIndex == 0)
            {
                StartCoroutine(Movement(180, index, index2));
            }
            else
            {
                StartCoroutine(Movement(180, index2, index));
            }
        }
    }
    
    /// <summary>
    /// Alternates between index_1 and index_2 after every 41 waits of one frame's length while the
    /// heading stays at degree. It stops as soon as the heading changes, the ship comes within 0.2
    /// of _targetPos, or its local position equals it.
    /// </summary>
    IEnumerator Movement(float degree, int index_1, int index_2)
    {
        while (degree == _last_degree && (_parent.transform.localPosition != _targetPos && Vector2.Distance(_parent.transform.position,_targetPos) >0.2f))
        {
            _spriteRenderer.sprite = SpriteList[index_1];
            for (int i = 0; i <= 40; i++)
            {
                if (degree != _last_degree || _parent.transform.localPosition == _targetPos)
                {
                    yield break;
                }

                if (Vector2.Distance(_parent.transform.position, _targetPos) <= 0.2f)
                {
                    yield break;
                }
                
                yield return new WaitForSeconds(Time.deltaTime);
            }
            _spriteRenderer.sprite = SpriteList[index_2];
            for (int i = 0; i <= 40; i++)
            {
                if (degree != _last_degree || _parent.transform.localPosition == _targetPos)
                {
                    yield break;
                }

                if (Vector2.Distance(_parent.transform.position, _targetPos) <= 0.2f)
                {
                    yield break;
                }
                
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }
    }
}
