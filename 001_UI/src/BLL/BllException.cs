/*
 * Exception that carries an ExceptionType, so callers such as the delete dialog can branch on the
 * kind of failure.
 */
using System;

namespace BLL
{
    public class BllException : Exception
    {
        private ExceptionType m_eType;

        public BllException(ExceptionType eType)
        {
            m_eType = eType;
        }

        public ExceptionType exceptionType
        {
            get { return m_eType; }
            set { m_eType = value; }
        }
    }
}
