-- 03: views and table functions over the masters.

-- a customer with its groupings and their names
create view vw_customermaster as
select c.id, c.name, c.licenceno, c.address, c.active,
       d.areaid, (select s.name from subgroupmaster s where s.id = d.areaid) as area,
       d.licencetypeid, (select s.name from subgroupmaster s where s.id = d.licencetypeid) as licencetype,
       d.customerclassid, (select s.name from subgroupmaster s where s.id = d.customerclassid) as customerclass,
       d.octroizoneid, (select s.name from subgroupmaster s where s.id = d.octroizoneid) as octroizone
from customermaster c
cross join lateral (
    select max(subgroupid) filter (where groupid = 'AREA') as areaid,
           max(subgroupid) filter (where groupid = 'LICENCETYPE') as licencetypeid,
           max(subgroupid) filter (where groupid = 'CUSTOMERCLASS') as customerclassid,
           max(subgroupid) filter (where groupid = 'OCTROIZONE') as octroizoneid
    from customerdetails where customerid = c.id) d;

-- an item with its brand and type
create view vw_itemmaster as
select i.id, i.name, i.bottlepercase, i.active,
       d.brandid, (select s.name from subgroupmaster s where s.id = d.brandid) as brand,
       d.itemtypeid, (select s.name from subgroupmaster s where s.id = d.itemtypeid) as itemtype
from itemmaster i
cross join lateral (
    select max(subgroupid) filter (where groupid = 'BRAND') as brandid,
           max(subgroupid) filter (where groupid = 'ITEMTYPE') as itemtypeid
    from itemdetails where itemid = i.id) d;

-- each area of the tree with its zone (its ancestor at level 2, or itself at level 2)
create view vw_customerareatree as
with recursive up as (
    select a.areaid, a.areaid as ancestorid, a.parentid, a.levelid from areatree a
    union all
    select up.areaid, p.areaid, p.parentid, p.levelid from up join areatree p on p.areaid = up.parentid
)
select up.areaid, up.ancestorid as zoneid, (select s.name from subgroupmaster s where s.id = up.ancestorid) as zone
from up where up.levelid = 2;

create view pdistributor as
select d.id as distributorid, d.name as distributor, d.erpcode, d.userid, d.areaid, d.transfercode
from distributormaster d;

-- a user and every user under that user
create function fngetuserchildren(userid varchar) returns table (usercode varchar) language sql stable as $$
    with recursive children as (
        select u.id from usermaster u where u.id = fngetuserchildren.userid
        union
        select u.id from usermaster u join children c on u.parentid = c.id
    )
    select id from children
$$;

-- an area and every area under it
create function fngetareachildren(areaid varchar) returns table (areacode varchar) language sql stable as $$
    with recursive children as (
        select a.areaid from areatree a where a.areaid = fngetareachildren.areaid
        union
        select a.areaid from areatree a join children c on a.parentid = c.areaid
    )
    select areaid from children
$$;
