/*
 * Extension methods on Character that check the admin tool's shared instakill flag and, only while
 * it is on, deal a plain damage hit.
 */
namespace AdminToolEpicLoot.Extensions
{
    public static class CharacterExtensions
    {
        /// <summary>
        /// True while the admin tool's instakill switch is on.
        /// </summary>
        public static bool IsInstakillDamageNow(this Character character)
        {
            // Ignores the character: every character gets the same shared static value.
            return AdminTool.s_instakillDamage;
        }

        public static void WelteraDamage(this Character character, float damage)
        {
            bool damageWasInstakill = character.IsInstakillDamageNow();
            if (!damageWasInstakill)
            {
                return;
            }
            HitData hitData = new HitData();
            hitData.m_damage.m_damage = damage;
            character.Damage(hitData);
        }
    }
}
