using System;

namespace Constants.Enumeration
{
    /// <summary>
    /// Classe de atributos que retorna o nome formatado de um elemento de um Enum
    /// </summary>
    public class DescriptionEnum : Attribute
    {
        private string value;
        /// <summary>
        /// Construtor da classe de atributos que requere o nome descritivo do atributo de para ser passado no parâmetro
        /// </summary>
        /// <param name="value">Descrição do atributo</param>
        public DescriptionEnum(string value)
        {
            this.value = value;
        }
        /// <summary>
        /// Valor do campo
        /// </summary>
        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// Recupera o valor de um atributo de um enum
        /// </summary>
        /// <param name="value">Nome do Atributo do enum</param>
        /// <returns></returns>
        public static string GetDescription(Enum value)
        {
            // GetField returns null for a value with no matching member, such as an undefined
            // number or a combination of flags, so the chained call throws there. A null value
            // also throws.
            DescriptionEnum[] atrs = (DescriptionEnum[])value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionEnum), false);

            // Members without the attribute fall back to their member name, so every defined
            // member still gets a label.
            if (atrs.Length == 0)
            {
                return value.ToString();
            }

            // Only the first attribute is read; the attribute is not marked for multiple use.
            return atrs[0].Value;
        }
    }
}
