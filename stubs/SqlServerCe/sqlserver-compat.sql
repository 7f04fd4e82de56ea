-- Stands in for SQL Server: LINQ to SQL compares bit columns with integer literals ([Flag] = 1);
-- this operator lets PostgreSQL compare a boolean with an integer the same way (non-zero is true).
CREATE FUNCTION public.sqlserver_boolean_equals_integer(boolean, integer) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OPERATOR public.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.sqlserver_boolean_equals_integer);
