using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using UnityEngine;

public class DodgeballThrowAbility : AgentAbility
{
    /// <summary>
    /// One discrete branch named "Movement" with three possible values.
    /// </summary>
    public override AbilityInfo AbilityInfo { get; } = new AbilityInfo(ActionBufferType.Discrete, "Movement", 3);

    // Параметры для дистанции до шара и его высоты
    public float carryDistance = 0.5f; // Расстояние от задней части игрока, на котором держится шар
    public float carryHeight = 0.5f; // Высота шара относительно центра игрока
    public float throwForce = 10f; // Сила броска

    public Transform ballPrefab; // Префаб шара

    /// <summary>
    /// Set only by PickUpBall and cleared only by ThrowBall, together with hasBall.
    /// </summary>
    private Transform carriedBall; // Шар, который несет агент
    private bool hasBall = false; // Флаг, указывающий, есть ли у агента шар
    public float maxSpeed = 15f; // Максимальная скорость, которую агент может достичь

    private Renderer ballRenderer; // Компонент Renderer шара для изменения цвета

    /// <summary>
    /// 1 picks up the ball (ballPrefab) when none is held, 2 throws the held ball, 0 does nothing.
    /// </summary>
    protected override void Execute(float value)
    {
        if (value == 1 && !hasBall && ballPrefab != null)
        {
            PickUpBall(ballPrefab);
        }
        else if (value == 2)
        {
            ThrowBall();
        }
    }

    protected override void OnDiscreteActivate(int value)
    {
        Execute(value);
    }

    // Метод для подбора шара
    private void PickUpBall(Transform ball)
    {
        carriedBall = ball;
        hasBall = true;
        ballRenderer = carriedBall.GetComponent<Renderer>();
        if (ballRenderer != null)
        {
            // The tag picks the ball colour; an agent tagged neither "kai" nor "albert" leaves the
            // material colour unchanged.
            if (CompareTag("kai"))
            {
                ballRenderer.material.color = new Color(0f / 255f, 94f / 255f, 239f / 255f);
            }
            else if (CompareTag("albert"))
            {
                ballRenderer.material.color = new Color(253f / 255f, 115f / 255f, 21f / 255f);
            }
        }

        // Parenting makes the ball follow the agent's transform until ThrowBall detaches it.
        carriedBall.SetParent(transform); // Прикрепление шара к агенту
    }

    // Метод для броска шара

    private void ThrowBall()
    {
        // Does nothing when no ball is held, so calling it twice is harmless.
        if (hasBall && carriedBall != null)
        {
            carriedBall.SetParent(null); // Открепляем шар

            Rigidbody ballRigidbody = carriedBall.GetComponent<Rigidbody>();
            if (ballRigidbody != null)
            {
                // Направление теперь основано только на повороте игрока
                Vector3 throwDirection = (transform.forward + transform.up * 0.1f).normalized;
                ballRigidbody.AddForce(throwDirection * throwForce, ForceMode.Impulse);

                // Восстанавливаем цвет шара
                if (ballRenderer != null)
                {
                    // The colour set here is the same one PickUpBall applied for that tag.
                    if (CompareTag("kai"))
                    {
                        ballRenderer.material.color = new Color(0f / 255f, 94f / 255f, 239f / 255f);
                    }
                    else if (CompareTag("albert"))
                    {
                        ballRenderer.material.color = new Color(253f / 255f, 115f / 255f, 21f / 255f);
                    }
                }
            }

            // Сброс состояния
            carriedBall = null;
            hasBall = false;
        }
    }
}
