/*
 * Snaps a ScrollRect's content to whole cells. It builds snap positions one cell apart across the
 * content's scroll range; after a drag ends, Update pulls the content toward the nearest one,
 * while ScrollTOneItem and ScrollTo tween it there with DOTween. Whenever a move settles, it turns
 * the content offset into a cell index and raises OnSelectionChange with it. OnListSizeChanged
 * must run again whenever the content's size changes, because the start offset and snap positions
 * are computed only there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectSnap : MonoBehaviour, IEventSystemHandler, IDragHandler, IEndDragHandler
{
    public const float LERP_DELAY   = 1.0f;

    public delegate void PageChange(int _page);
    public event PageChange OnSelectionChange;
    
    public delegate void OnCompleteDelegate();

    public Transform List;

    public float CellSize { get; private set; }

    private RectTransform m_listRectTransform;
    private List<Vector3> m_scrollPositions;
    private ScrollRect m_scrollRect;
    private RectTransform m_scrollRectTransform;

    private int m_scrollPos;
    private float m_startPos;
    private Vector3 m_lerpTarget;
    private bool m_isLerping;

    private OnCompleteDelegate m_scrollCompleteDelegate;
    
    public void Awake()
    {
        m_scrollRect = gameObject.GetComponent<ScrollRect>();
        GridLayoutGroup glg = List.GetComponent<GridLayoutGroup>();
        // The step between snap points along the scroll axis is cell size plus spacing, so cells
        // 200 wide with 20 spacing give 220. Any rect not marked horizontal is treated as
        // vertical.
        CellSize = m_scrollRect.horizontal ? glg.cellSize.x + glg.spacing.x : glg.cellSize.y + glg.spacing.y;

        m_scrollRectTransform = m_scrollRect.transform as RectTransform;
        if (m_scrollRectTransform == null)
            throw new ApplicationException("scroll rect has no rect transform!");
        
        m_listRectTransform = List as RectTransform;
        if (m_listRectTransform == null)
            throw new ApplicationException("list has no rect transform!");
        
        m_scrollPositions = new List<Vector3>();
    }

    public void Start()
    {
        m_isLerping = false;
        OnListSizeChanged();
        if (OnSelectionChange != null)
            OnSelectionChange(m_scrollPos);
    }

    public void Update()
    {
        if (!m_isLerping)
            return;

        // The target is the first argument, so with a deltaTime of 0.016 each frame keeps only
        // 1.6% of the remaining gap and reaches the target within a few frames.
        m_listRectTransform.localPosition = Vector3.Lerp(m_lerpTarget, m_listRectTransform.localPosition, LERP_DELAY * Time.deltaTime);

        if (Vector3.Distance(m_lerpTarget, List.localPosition) >= LORVIVIOLib.utility.Math.TOLERANCE)
            return;

        float listPos = m_scrollRect.horizontal ? m_lerpTarget.x : m_lerpTarget.y;
        // Gets the page index from the snapped target: with m_startPos 220, target x -220 and
        // CellSize 220, (-220-220)/220 = -2, which gives page 2.
        m_scrollPos = System.Math.Abs((int)((listPos - m_startPos) / CellSize));
        if (OnSelectionChange != null)
            OnSelectionChange(m_scrollPos);

        m_isLerping = false;
    }

    
    public void OnListSizeChanged()
    {
        // The start offset comes first because both following calls read it.
        m_startPos = GetMinScrollPos();
        ResetScrollPosition();
        CalculateScrollPositions();
    }

    public void ResetScrollPosition()
    {
        m_listRectTransform.localPosition = m_scrollRect.horizontal ? new Vector3(m_startPos, 0, 0) : new Vector3(0, m_startPos, 0);
    }

    public void OnDrag(PointerEventData _data)
    {
        // Dragging cancels any snap in progress, so Update does not pull against the user.
        m_isLerping = false;
    }

    public void OnEndDrag(PointerEventData _data)
    {
        m_lerpTarget = FindClosestFrom(m_listRectTransform.localPosition);
        m_isLerping = true;
    }

    public void ScrollTOneItem(bool _upOrLeft)
    {
        Vector3 scrollPos = GetNextScrollPos(_upOrLeft);
        m_listRectTransform.DOLocalMove(scrollPos, 0.25f).OnComplete(ScrollOneItemComplete);
    }

    public void ScrollTo(int _position, OnCompleteDelegate _scrollToComplete = null)
    {
        // The duration is 0.1 s per page travelled, so moving from page 1 to page 4 takes 0.3 s
        // and the current page takes zero.
        int distance = System.Math.Abs(_position - m_scrollPos);
        // Only one callback is kept, so a later ScrollTo replaces one that has not run yet.
        m_scrollCompleteDelegate = _scrollToComplete;

        Vector3 scrollPos = GetScrollPosTo(_position);
        m_listRectTransform.DOLocalMove(scrollPos, distance*0.1f).OnComplete(ScrollToComplete);
    }

    private void ScrollOneItemComplete()
    {
        UpdateScrollPosition();
    }

    private void ScrollToComplete()
    {
        UpdateScrollPosition();
        if (m_scrollCompleteDelegate != null)
            m_scrollCompleteDelegate();
    }
    
    private void UpdateScrollPosition()
    {
        float listPos = m_scrollRect.horizontal ? m_listRectTransform.localPosition.x - m_startPos : m_listRectTransform.localPosition.y - m_startPos;
        // The cast truncates toward zero before Abs, so an offset of -329 over a CellSize of 220
        // gives 1.
        m_scrollPos = System.Math.Abs((int) (listPos / CellSize));
        if (OnSelectionChange != null)
            OnSelectionChange(m_scrollPos);
    }
    
    private Vector3 GetNextScrollPos(bool _upOrLeft)
    {
        Vector3 scrollPos = m_listRectTransform.localPosition;

        if (m_scrollRect.horizontal)
            scrollPos.x += _upOrLeft ? -CellSize : CellSize;
        else
            scrollPos.y += _upOrLeft ? CellSize : -CellSize;
        
        // Snapping keeps the result on a snap point, so a step past either end stops at the last
        // position.
        return FindClosestFrom(scrollPos);
    }
    
    private Vector3 GetScrollPosTo(int _position)
    {
        Vector3 scrollPos = m_scrollRect.horizontal ? new Vector3(m_startPos - _position * CellSize, 0, 0) : new Vector3(0, m_startPos + _position * CellSize, 0);
        return FindClosestFrom(scrollPos);
    }

    private void CalculateScrollPositions()
    {
        m_scrollPositions.Clear();

        if (List.childCount <= 0)
            return;

        // With a 1100-wide list in a 660-wide viewport, the minimum is 220 and the range is 440,
        // so CellSize 220 gives 2 iterations and, with the inclusive loop, snap points at x 220, 0
        // and -220.
        int iterations = (int)(GetScrollRange() / CellSize);
        for (int i = 0; i <= iterations; i++)
            m_scrollPositions.Add(m_scrollRect.horizontal ? new Vector3(m_startPos - i * CellSize, 0, 0) : new Vector3(0 , m_startPos + i * CellSize, 0));
    }

    private Vector3 FindClosestFrom(Vector3 _start)
    {
        Vector3 closest = Vector3.zero;
        float distance = Mathf.Infinity;

        foreach (Vector3 scrollPos in m_scrollPositions)
        {
            // The strict comparison keeps the first of equally near positions; with no positions
            // the result is Vector3.zero.
            if (Vector3.Distance(_start, scrollPos) >= distance)
                continue;

            distance = Vector3.Distance(_start, scrollPos);
            closest = scrollPos;
        }
        return closest;
    }

    private float GetScrollRange()
    {
        return Mathf.Abs(GetMinScrollPos()) + Mathf.Abs(GetMaxScrollPos());
    }

    private float GetMinScrollPos()
    {
        // The horizontal minimum is positive and the vertical one negative. GetMaxScrollPos
        // returns the negation, so the range is twice this value's magnitude.
        return m_scrollRect.horizontal ? m_listRectTransform.rect.width * .5f - m_scrollRectTransform.rect.width * .5f : -(m_listRectTransform.rect.height * .5f - m_scrollRectTransform.rect.height * .5f);
    }
    
    private float GetMaxScrollPos()
    {
        return m_scrollRect.horizontal ? -(m_listRectTransform.rect.width * .5f - m_scrollRectTransform.rect.width * .5f) : m_listRectTransform.rect.height * .5f - m_scrollRectTransform.rect.height * .5f;
    }
}
