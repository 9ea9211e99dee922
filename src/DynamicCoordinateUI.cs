using UnityEngine;

public class DynamicCoordinateUI : MonoBehaviour
{
    public Camera mainCamera; // 월드 좌표를 계산할 때 기준이 될 메인 카메라
    public PolygonCollider2D mapBounds; // 맵 경계
    public RectTransform contentParent;
    public RectTransform verticalContentParent;
    public float uiCellWidth = 45.0f;
    public float maxGridCount = 50.0f;
    public float uiCellHeight = 45.0f; 
    public float maxVerticalGridCount = 50.0f;

    void LateUpdate()
    {
        if (mainCamera == null || mapBounds == null || contentParent == null) return;

        float mapMinX = mapBounds.bounds.min.x;
        float mapWidth = mapBounds.bounds.size.x;
        float camHalfWidth = mainCamera.orthographicSize * mainCamera.aspect;

        // Fraction of the map width lying left of the camera's left edge, clamped to 0..1.
        // Example: map from x=-10, width 40, camera x=6 with half-width 4: (6-4+10)/40 = 0.3. A
        // zero-width collider makes this divide by zero.
        float currentOffset = Mathf.Clamp01((mainCamera.transform.position.x - camHalfWidth - mapMinX) / mapWidth);

        float contentWidth = uiCellWidth * maxGridCount;
        // Negative so the horizontal strip slides left as the view moves right; 0.3 of 45*50 =
        // 2250 gives -675.
        float targetX = -1 * (currentOffset * contentWidth);

        // Rate is frame-scaled, so at 30 fps or slower the factor reaches 1 and the strip snaps
        // straight to the target.
        float lerpedX = Mathf.Lerp(contentParent.anchoredPosition.x, targetX, Time.deltaTime * 30f);
        contentParent.anchoredPosition = new Vector2(lerpedX, contentParent.anchoredPosition.y);
        // Runs after the horizontal null check, so a missing contentParent also stops the vertical
        // strip.
        UpdateVerticalCoordinates();
    }
    void UpdateVerticalCoordinates()
    {
        if (mainCamera == null || mapBounds == null || verticalContentParent == null) return;

        // 맵의 Y축 경계 계산
        float mapMaxY = mapBounds.bounds.max.y;
        float mapHeight = mapBounds.bounds.size.y;

        // 메인 카메라의 상단(Y) 위치 계산
        float camHalfHeight = mainCamera.orthographicSize;
        float camTopY = mainCamera.transform.position.y + camHalfHeight;

        // 맵의 상단(Max Y)에서 카메라 상단까지의 거리를 맵 높이로 나누어 비율 계산
        // Y축은 위로 갈수록 높아지므로, 맵의 최대 높이(mapMaxY)에서 현재 카메라 상단 위치를 뺍니다.
        float currentOffsetY = Mathf.Clamp01((mapMaxY - camTopY) / mapHeight);

        // UI 내부 콘텐츠의 전체 수직 패딩/높이 계산
        float contentHeight = uiCellHeight * maxVerticalGridCount;

        // 콘텐츠가 위로 밀려 나가야 하므로 비율에 콘텐츠 높이 부여 (수평과 형태 일치)
        float targetY = currentOffsetY * contentHeight;

        // Lerp를 통한 자연스러운 이동
        float lerpedY = Mathf.Lerp(verticalContentParent.anchoredPosition.y, targetY, Time.deltaTime * 30f);
        
        // 수직 UI 콘텐츠 이동 적용
        verticalContentParent.anchoredPosition = new Vector2(verticalContentParent.anchoredPosition.x, lerpedY);
    }
}
