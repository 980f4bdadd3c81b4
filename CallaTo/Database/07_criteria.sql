-- 07: what the criteria-engine trees of CallaTo read (TestMailImport.createBrandXML, createAreaXML,
-- createCustClassXML; SolbeRio's own createAreaXML and createCustClassXML need only 02 and 03).

-- the items of a brand are listed in this order
alter table itemmaster add column displayorder int not null default 0;

-- a customer with its groupings, under the names that the customer lists use
create view pcustomer as
select c.id as customerid, c.name as customer, c.areaid, c.area, c.licencetypeid, c.licencetype,
       c.customerclassid, c.customerclass, c.octroizoneid, c.octroizone
from vw_customermaster c;


-- each area with the list of the areas above it and itself (top first, comma separated)
create view areaparentlist as
with recursive up as (
    select a.areaid, a.parentid, a.areaid::text as areaparentid from areatree a
    union all
    select up.areaid, p.parentid, p.areaid || ',' || up.areaparentid from up join areatree p on p.areaid = up.parentid
)
select areaid, areaparentid from up where parentid is null;

-- the area of each user
create view userareamapping as
select u.id as userid, u.areaid as userareaid from usermaster u where u.areaid is not null;

-- the customers of a user and of every user under that user
create function fngetcustomersonly(userid varchar) returns table (customerid varchar) language sql stable as $$
    select distinct c.customerid from customerdivisionsalesman c
    where c.userid in (select usercode from fngetuserchildren(fngetcustomersonly.userid))
$$;

-- the brands in their sequence (the order of their items), each with its serial number
create function prbrandsequence() returns table ("BrandId" varchar, "SerialNo" int) language sql stable as $$
    select s.id, (row_number() over (order by min(i.displayorder), s.name))::int
    from subgroupmaster s
    left join itemdetails d on d.groupid = 'BRAND' and d.subgroupid = s.id
    left join itemmaster i on i.id = d.itemid
    where s.groupid = 'BRAND'
    group by s.id, s.name
    order by 2
$$;
