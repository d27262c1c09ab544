/*
 * Shows up to five item icons, loading each texture asynchronously from a bundle and arranging the
 * slots according to how many items there are. Start records the scene-set position of every slot
 * as the layout reference. SetItem cancels any pending loads, starts one load per item code and
 * redoes the layout. SetIconPosition works out each slot's position and visibility from
 * m_itemCount alone. OnDestroy cancels any loads still running.
 */
using UniRx;
using UnityEngine;


namespace Island.UI
{
  public class GuideScenarioItemView : MyMonoBehaviour
  {
    public int m_itemCount = 0;
    public UITexture[] m_itemTexture = new UITexture[5];
    public GameObject[] m_objItem = new GameObject[5];

    /// <summary>
    /// Reference positions captured once in Start; the layout reads them, never the current
    /// transforms.
    /// </summary>
    private Vector3[] m_itemPos = new Vector3[5];
    private System.IDisposable[] itemDisposable = new System.IDisposable[5];

    void Start()
    {
      for (int i = 0; i < m_objItem.Length; i++)
      {
        m_itemPos[i] = m_objItem[i].transform.localPosition;
      }

      m_itemCount = 0;
      SetIconPosition();
    }

    /// <summary>
    /// Cancelling old loads stops a texture from an earlier SetItem call arriving late and
    /// overwriting a newly requested one.
    /// </summary>
    private void DisposeAsyncs()
    {
      for (int cnt = 0; cnt < itemDisposable.Length; cnt++)
      {
        if (itemDisposable[cnt] != null)
        {
          itemDisposable[cnt].Dispose();
          itemDisposable[cnt] = null;
        }
      }
    }

    /// <summary>
    /// The position is written only when the object is shown; a hidden slot keeps its previous
    /// position.
    /// </summary>
    void SetPosition(GameObject obj, float x, float y, bool sw)
    {
      if (sw == true)
      {
        var p = obj.transform.localPosition;
        p.x = x;
        p.y = y;
        obj.transform.localPosition = p;
      }
      obj.SetActive(sw);
    }

    /// <summary>
    /// itemCode may hold at most five codes, since the texture and disposable arrays have five
    /// slots.
    /// </summary>
    public void SetItem(int[] itemCode)
    {
      DisposeAsyncs();

      m_itemCount = itemCode.Length;
      for (int i = 0; i < m_itemCount; ++i)
      {
        // A per-iteration copy, so each callback fills its own slot rather than the final loop
        // value.
        int index = i;
        string path = "Images/Item/item_" + itemCode[i];
        itemDisposable[i] = Pool.LoadFromBundleAsync<Texture2D>(path).Subscribe(tex =>
        {
          m_itemTexture[index].mainTexture = tex;
        }, e =>
        {
          // If the load fails, the slot is left with no texture.
          m_itemTexture[index].mainTexture = null;
        });
      }
      SetIconPosition();
    }

    /// <summary>
    /// Only the count is reset; the slots stay as laid out until SetItem runs the layout again.
    /// </summary>
    public void ClearItem()
    {
      m_itemCount = 0;
    }

    void SetIconPosition()
    {
      // With one item, slot 0 moves to slot 3's x at y 0. With up to three items, the visible
      // slots sit at y 0. With four items, slot 3 moves to x 0 while slots 0 to 2 keep their
      // stored y.
      SetPosition(m_objItem[0], m_itemCount == 1 ? m_itemPos[3].x : m_itemPos[0].x, m_itemCount <= 3 ? 0 : m_itemPos[0].y, m_itemCount > 0);
      SetPosition(m_objItem[1], m_itemCount == 1 ? m_itemPos[4].x : m_itemPos[1].x, m_itemCount <= 3 ? 0 : m_itemPos[1].y, m_itemCount > 1);
      SetPosition(m_objItem[2], m_itemPos[2].x, m_itemCount <= 3 ? 0 : m_itemPos[2].y, m_itemCount > 2);
      SetPosition(m_objItem[3], m_itemCount == 4 ? 0 : m_itemPos[3].x, m_itemPos[3].y, m_itemCount > 3);
      SetPosition(m_objItem[4], m_itemPos[4].x, m_itemPos[4].y, m_itemCount > 4);
    }

    void OnDestroy()
    {
      DisposeAsyncs();
    }
  }
}
