// Stand-in for the TameableAnimals mod: the component that makes an animal tameable, its foods
// and its threat verdict.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TameableAnimals
{
    public class TameableAnimal : MonoBehaviour
    {
        public Character m_character;
        public Tameable m_tameable;
        public AnimalAI m_animalAI;
        public List<string> m_foods = new List<string>();

        public bool UsesAnimalAI => m_animalAI != null;

        /// <summary>
        /// Added last to the animal, so it finds its siblings.
        /// </summary>
        private void Awake()
        {
            m_character = GetComponent<Character>();
            m_tameable = GetComponent<Tameable>();
            m_animalAI = GetComponent<AnimalAI>();
        }

        public HashSet<string> GetFoodSharedNames() => new HashSet<string>(m_foods);

        /// <summary>
        /// Players are threats to untamed animals.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsThreat(Character other) => other is Player && !m_character.IsTamed();
    }
}
